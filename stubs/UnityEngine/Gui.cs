// Stand-in for Unity's immediate-mode GUI: it draws nothing, it records what was drawn for the host's
// screen command, and answers Buttons and Toggles from the touches that end inside them (see README).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public string name;
        public GUIStyleState normal = new GUIStyleState();
        public Font font;
        public TextAnchor alignment;
        public int fontSize = 20;

        public GUIStyle() { }
        public GUIStyle(string name, Texture2D background) { this.name = name; normal.background = background; }

        public Vector2 CalcSize(GUIContent content)
        {
            // Size is estimated from the character count, half of fontSize wide per character and
            // 1.2 fontSize high, so "Play" at 20 gives 40 by 24, unlike Unity, which measures the
            // glyphs of the font.
            return new Vector2(content.text.Length * fontSize * 0.5f, fontSize * 1.2f);
        }
    }

    public class GUISkin : Object { }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public static class GUI
    {
        public static bool enabled = true;
        public static GUISkin skin;
        internal static List<string> items = new List<string>();
        static List<Vector2> offsets = new List<Vector2>();
        static List<Rect> clips = new List<Rect>();
        static HashSet<int> usedTouches = new HashSet<int>();

        internal static void BeginFrame()
        {
            items.Clear();
            usedTouches.Clear();
            offsets.Clear();
            clips.Clear();
            offsets.Add(Vector2.zero);
            clips.Add(new Rect(0, 0, Screen.width, Screen.height));
        }

        static Rect Absolute(Rect r)
        {
            Vector2 o = offsets[offsets.Count - 1];
            return new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
        }

        static Rect Intersect(Rect a, Rect b)
        {
            float x = Mathf.Max(a.x, b.x), y = Mathf.Max(a.y, b.y);
            float x2 = Mathf.Min(a.x + a.width, b.x + b.width), y2 = Mathf.Min(a.y + a.height, b.y + b.height);
            return new Rect(x, y, Mathf.Max(0, x2 - x), Mathf.Max(0, y2 - y));
        }

        static bool Record(string kind, Rect r, string what)
        {
            Rect a = Absolute(r);
            Rect seen = Intersect(a, clips[clips.Count - 1]);
            if (seen.width <= 0 || seen.height <= 0) return false;
            items.Add(string.Format("{0} {1} [{2} {3} {4} {5}]{6}", kind, what, Mathf.RoundToInt(a.x), Mathf.RoundToInt(a.y),
                Mathf.RoundToInt(a.width), Mathf.RoundToInt(a.height), enabled ? "" : " disabled"));
            return true;
        }

        static bool Clicked(Rect r)
        {
            // A press counts when a touch ends inside the control, wherever it began, unlike
            // Unity, whose Button also needs the press to begin on that control.
            if (!enabled) return false;
            Rect seen = Intersect(Absolute(r), clips[clips.Count - 1]);
            foreach (Touch t in Input.touches)
            {
                if (t.phase != TouchPhase.Ended || usedTouches.Contains(t.fingerId)) continue;
                if (seen.Contains(new Vector2(t.position.x, Screen.height - t.position.y)))
                {
                    usedTouches.Add(t.fingerId);
                    return true;
                }
            }
            return false;
        }

        static string Name(GUIStyle style) { return style == null ? "-" : style.name; }
        static string Quote(string text) { return "\"" + text + "\""; }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return Record("button", position, Name(style) + (text.Length > 0 ? " " + Quote(text) : "")) && Clicked(position);
        }

        public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
        {
            bool shown = Record("toggle", position, Name(style) + (value ? " on" : " off"));
            return shown && Clicked(position) ? !value : value;
        }

        public static void Label(Rect position, string text, GUIStyle style) { Record("label", position, Quote(text) + " " + Name(style)); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Label(position, content.text, style); }

        public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
            Record("texture", position, image == null ? "-" : image.name);
        }

        public static void BeginGroup(Rect position)
        {
            Rect a = Absolute(position);
            clips.Add(Intersect(a, clips[clips.Count - 1]));
            offsets.Add(new Vector2(a.x, a.y));
        }

        public static void EndGroup()
        {
            clips.RemoveAt(clips.Count - 1);
            offsets.RemoveAt(offsets.Count - 1);
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            Rect a = Absolute(position);
            clips.Add(Intersect(a, clips[clips.Count - 1]));
            offsets.Add(new Vector2(a.x - scrollPosition.x + viewRect.x, a.y - scrollPosition.y + viewRect.y));
            // The scroll position comes back unchanged and no scrollbars are recorded, unlike
            // Unity, where dragging or the scrollbars change it.
            return scrollPosition;
        }

        public static void EndScrollView() { EndGroup(); }
    }
}
