/*
 * Shows an integer as one digit texture per renderer, least significant digit first, padding the
 * remaining slots up to seven with texs[10].
 */
using UnityEngine;

public class Score : MonoBehaviour {
    public Renderer[]   rens;
    public Texture2D[]  texs;

    // Use this for initialization
    private void Start () {
    }
	
    // Update is called once per frame
    private void Update () {
	}

    public void SetValue(int value)
    {
        string          strValue = value.ToString();
        int             ix = strValue.Length - 1;
        int             lp;
        for (lp = 0; ix >= 0; ++lp) {
            // For 42, rens[0] gets texs[2] and rens[1] gets texs[4].
            rens[lp].material.mainTexture = texs[strValue[ix] - '0'];
            --ix;
        }
        for (;lp < 7; ++lp) {
            rens[lp].material.mainTexture = texs[10];
        }
    }
}
