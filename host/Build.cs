// What the Unity editor would hold for the levels: objects, components and blank placeholder assets,
// each placeholder named after the field it fills.
using UnityEngine;

public static class Build
{
    public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        // The parent is set before localPosition, so the x, y, z given are relative to the parent
        // when there is one, and world coordinates when there is none.
        if (parent != null) go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    // A prefab: an object that is not in the level, for Instantiate.
    public static GameObject Prefab(string name)
    {
        // The object is made by Engine.Prefab, not by Obj, so Instantiate can copy it.
        return Engine.Prefab(name);
    }

    public static Texture2D Tex(string name, int width = 64, int height = 64)
    {
        // The texture's name is the only link between a placeholder and the field it fills.
        return new Texture2D(width, height) { name = name };
    }

    public static Texture2D[] Texs(string field, int count, int width = 64, int height = 64)
    {
        Texture2D[] texs = new Texture2D[count];
        // Each element is named after the field and its index: for example, Texs("texLoadings", 4)
        // gives texLoadings[0] to texLoadings[3], each 64x64 by default.
        for (int i = 0; i < count; i++) texs[i] = Tex(field + "[" + i + "]", width, height);
        return texs;
    }

    public static GUIStyle Style(string name, int width, int height)
    {
        // Each style gets its own blank texture with the same name and size.
        return new GUIStyle(name, Tex(name, width, height));
    }

    public static GUIStyle[] Styles(string field, int count, int width, int height)
    {
        GUIStyle[] styles = new GUIStyle[count];
        for (int i = 0; i < count; i++) styles[i] = Style(field + "[" + i + "]", width, height);
        return styles;
    }

    public static Font[] Fonts(string field, int count)
    {
        Font[] fonts = new Font[count];
        for (int i = 0; i < count; i++) fonts[i] = new Font { name = field + "[" + i + "]" };
        return fonts;
    }

    public static AudioClip Clip(string name, float length = 0.3f)
    {
        // The default length of 0.3 applies to UI sounds; callers pass a longer length for music,
        // such as the 60 seconds of menuMusic.
        return new AudioClip { name = name, length = length };
    }

    // The main camera, with the audio source that BgBase.PlayUi plays on.
    public static GameObject Camera(float x, float y, float z, float pitch = 0)
    {
        GameObject go = Obj("Main Camera", null, x, y, z);
        // The stub's Camera.main finds the active object with this tag and a Camera component, so
        // each level needs this tag on its camera.
        go.tag = "MainCamera";
        // The pitch is a rotation about x; PlayTap passes 30, which tilts the view down towards
        // the lanes.
        go.transform.localRotation = Quaternion.Euler(pitch, 0, 0);
        go.AddComponent<Camera>();
        go.AddComponent<AudioSource>();
        return go;
    }

    public static Renderer Quad(GameObject go, Texture texture = null)
    {
        Renderer ren = go.AddComponent<Renderer>();
        // This sets the texture through Renderer.material, which is materials[0].
        ren.material.mainTexture = texture;
        return ren;
    }

    public static BoxCollider Box(GameObject go, float sx, float sy, float sz)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(sx, sy, sz);
        return box;
    }

    public static GUITexture GuiTex(GameObject go, Texture texture, float x, float y, Rect inset)
    {
        go.transform.localPosition = new Vector3(x, y, 0);
        // A zero scale makes GetScreenRect depend only on the position and the pixel inset. For
        // example, x 0.5 with inset (-16, -16, 32, 32) gives a 32-pixel square centred at half the
        // screen's width.
        go.transform.localScale = Vector3.zero;
        GUITexture gt = go.AddComponent<GUITexture>();
        gt.texture = texture;
        gt.pixelInset = inset;
        return gt;
    }

    public static TextMesh Text(GameObject go, string text = "")
    {
        Quad(go);
        TextMesh tm = go.AddComponent<TextMesh>();
        tm.text = text;
        return tm;
    }

    public static Animation Anim(GameObject go, params string[] clips)
    {
        Animation anim = go.AddComponent<Animation>();
        // Every clip lasts 0.5 seconds, and the first name given becomes the default clip.
        foreach (string clip in clips) anim.AddClip(new AnimationClip(clip, 0.5f), clip);
        return anim;
    }

    // The menu background prefab (BgRight fits its GUITexture to the screen) and the bubbles; the loading
    // pictures and UI sounds of every BgBase.
    public static void Base(BgBase bg)
    {
        GameObject pre = Prefab("preBg");
        // Scale one with a zero inset makes the rect the whole screen, because p.x * width - width
        // / 2 is 0 at x 0.5.
        GuiTex(pre, Tex("preBg", 800, 480), 0.5f, 0.5f, new Rect(0, 0, 0, 0)).transform.localScale = Vector3.one;
        pre.AddComponent<BgRight>();
        bg.preBg = pre.transform;
        // This is a one-element array holding a bubble prefab centred horizontally.
        bg.preBubbles = new Transform[] { Bubble(Prefab("preBubbles[0]"), 0.5f).transform };
        bg.texLoadings = Texs("texLoadings", 4, 64, 64);
        bg.acUi = Clip("acUi");
        bg.acUiBack = Clip("acUiBack");
    }

    public static GameObject Bubble(GameObject go, float x)
    {
        // The bubble sits at height 0.1 of the screen, as a 32-pixel square centred on its
        // position.
        GuiTex(go, Tex("bubble", 32, 32), x, 0.1f, new Rect(-16, -16, 32, 32));
        go.AddComponent<Bubble>();
        return go;
    }
}
