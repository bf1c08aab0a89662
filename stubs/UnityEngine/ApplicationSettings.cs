// Stand-in for Unity's Application settings: data and cache paths, platform (see README).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer, Android }

    public static partial class Application
    {
        // Read from the environment each time (tests change the settings between runs).
        public static string persistentDataPath { get { return Folder("RT_DATA_PATH", "data"); } }
        public static string temporaryCachePath { get { return Folder("RT_CACHE_PATH", "cache"); } }

        /// <summary>
        /// Defaults to Android; Unity returns the platform actually running.
        /// </summary>
        public static RuntimePlatform platform
        {
            get
            {
                RuntimePlatform p;
                return Enum.TryParse(Environment.GetEnvironmentVariable("RT_PLATFORM"), true, out p) ? p : RuntimePlatform.Android;
            }
        }

        static string Folder(string setting, string name)
        {
            string path = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "rhythmtap", name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
