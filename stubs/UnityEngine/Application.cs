// Stand-in for Unity's Application and SystemLanguage (UnityEngine): data path, levels, OpenURL, Quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_DataPath;

        // env var UNITY_DATAPATH, else the repo's data/ folder (found upwards from the program: the folder with data/ and src/)
        public static string dataPath
        {
            get
            {
                if (s_DataPath == null)
                    s_DataPath = FindDataPath();
                return s_DataPath;
            }
            internal set { s_DataPath = value; }
        }

        private static string FindDataPath()
        {
            string env = Environment.GetEnvironmentVariable("UNITY_DATAPATH");
            if (!string.IsNullOrEmpty(env))
                return env.TrimEnd('/', '\\');
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "data")) && Directory.Exists(Path.Combine(dir.FullName, "src")))
                    return Path.Combine(dir.FullName, "data");
            return Path.Combine(AppContext.BaseDirectory, "data");
        }

        /// <summary>
        /// This only prints the address to standard output. Unity opens it in the system's default
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL " + url); }

        // the host ends after this frame
        public static void Quit() { Engine.QuitRequested = true; }

        // takes effect at the end of the frame
        public static void LoadLevel(string name) { Engine.RequestLoad(name); }

        public static string loadedLevelName { get { return Engine.loadedLevelName; } }

        public static bool isLoadingLevel { get { return Engine.isLoadingLevel; } }

        /// <summary>
        /// This stays English unless the host sets it, whereas Unity reports the language of the
        /// operating system.
        /// </summary>
        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;

        public static bool isPlaying { get { return true; } }

        public static bool isEditor { get { return false; } }
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        Hungarian = 18,
        Unknown = 40
    }
}
