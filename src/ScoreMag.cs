/*
 * Sets this object's renderer, cached in Awake, to a texture picked by value.
 */
using UnityEngine;

public class ScoreMag : MonoBehaviour {
    public Texture2D[]  texs;

    private Renderer    thisRen;
	
    private void Awake() {
        thisRen = renderer;
    }
    public void SetValue(int value)
    {
        // Value 1 maps to texs[0], and values above 6 use texs[5].
        value--;
        if (value > 5)
            value = 5;
        thisRen.material.mainTexture = texs[value];
    }
}
