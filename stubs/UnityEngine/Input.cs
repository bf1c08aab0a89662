// Stand-in for Unity's Input, Time, Screen, Debug, Handheld, iPhoneUtils and Application's level calls (see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None, Escape }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
        public float deltaTime;
    }

    public static class Input
    {
        class Finger { public Vector2 position; public TouchPhase phase; }
        static SortedDictionary<int, Finger> fingers = new SortedDictionary<int, Finger>();
        static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static Touch[] frameTouches = new Touch[0];

        public static Touch[] touches { get { return (Touch[])frameTouches.Clone(); } }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }

        // The host's input: x, y in screen pixels with the origin at the top left, as the screen command prints.
        public static void TouchDown(int finger, float x, float y)
        {
            fingers[finger] = new Finger { position = new Vector2(x, Screen.height - y), phase = TouchPhase.Began };
        }

        public static void TouchMove(int finger, float x, float y)
        {
            if (fingers.TryGetValue(finger, out Finger f))
            {
                f.position = new Vector2(x, Screen.height - y);
                if (f.phase != TouchPhase.Began) f.phase = TouchPhase.Moved;
            }
        }

        public static void TouchUp(int finger)
        {
            if (fingers.TryGetValue(finger, out Finger f)) f.phase = TouchPhase.Ended;
        }

        public static void KeyDown(KeyCode key) { keys.Add(key); }

        internal static void Clear() { fingers.Clear(); keys.Clear(); frameTouches = new Touch[0]; }

        internal static void BeginFrame()
        {
            frameTouches = fingers.Select(kv => new Touch { fingerId = kv.Key, position = kv.Value.position, phase = kv.Value.phase, deltaTime = Time.deltaTime }).ToArray();
        }

        internal static void EndFrame()
        {
            foreach (int id in fingers.Keys.ToList())
            {
                Finger f = fingers[id];
                if (f.phase == TouchPhase.Ended) fingers.Remove(id);
                else f.phase = TouchPhase.Stationary;
            }
            // Keys are cleared at the end of every frame, so GetKey is true only during the frame
            // after KeyDown, unlike Unity, where it stays true while the key is held.
            keys.Clear();
        }
    }

    public static class Time
    {
        public static float time;
        /// <summary>
        /// Always 1/60 s here, unlike Unity, where deltaTime is measured each frame.
        /// </summary>
        public static float deltaTime { get { return Engine.frameTime; } }
    }

    public static class Screen
    {
        /// <summary>
        /// The size comes from RT_SCREEN_WIDTH and RT_SCREEN_HEIGHT, else 800 by 480, not from a
        /// real display as in Unity.
        /// </summary>
        public static int width { get { return Setting("RT_SCREEN_WIDTH", 800); } }
        public static int height { get { return Setting("RT_SCREEN_HEIGHT", 480); } }

        static int Setting(string name, int value)
        {
            int.TryParse(Environment.GetEnvironmentVariable(name), out int v);
            return v > 0 ? v : value;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Print(message == null ? "Null" : message.ToString()); }
    }

    public static class Handheld
    {
        public static void Vibrate() { Engine.Print("[vibrate]"); }
    }

    public enum iPhoneMovieControlMode { Full, Minimal, CancelOnTouch, Hidden }

    public static class iPhoneUtils
    {
        public static void PlayMovie(string path, Color bgColor, iPhoneMovieControlMode mode) { Engine.Print("[movie] " + path); }
    }

    public static partial class Application
    {
        public static void LoadLevel(string name)
        {
            Engine.Print("[load level] " + name);
            Engine.RequestLevel(name);
        }

        public static void LoadLevelAsync(string name) { LoadLevel(name); }

        public static void Quit()
        {
            Engine.Print("[quit]");
            Engine.quit = true;
        }
    }
}
