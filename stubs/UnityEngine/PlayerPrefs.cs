// Stand-in for Unity's PlayerPrefs (UnityEngine): kept in one text file so that settings survive a restart.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private struct Entry
        {
            public char kind;     // 'i' int, 'f' float, 's' string
            public string value;
        }

        private static readonly Dictionary<string, Entry> s_Entries = new Dictionary<string, Entry>();
        private static string s_FilePath;
        private static bool s_Loaded;

        // the file: env var UNITY_PLAYERPREFS, else ~/.config/alienfrontier/playerprefs.txt; a test can set another
        public static string FilePath
        {
            get
            {
                if (s_FilePath == null)
                {
                    string env = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
                    s_FilePath = !string.IsNullOrEmpty(env) ? env
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                            ".config", "alienfrontier", "playerprefs.txt");
                }
                return s_FilePath;
            }
            // Unity's PlayerPrefs has no such property; setting it here drops every loaded entry,
            // and the next access reads the new file.
            set
            {
                s_FilePath = value;
                s_Loaded = false;
                s_Entries.Clear();
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            Entry e;
            int v;
            if (Find(key, 'i', out e) && int.TryParse(e.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                return v;
            return defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            Entry e;
            float v;
            if (Find(key, 'f', out e) && float.TryParse(e.value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                return v;
            return defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            Entry e;
            return Find(key, 's', out e) ? e.value : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }

        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }

        public static void SetString(string key, string value) { Set(key, 's', value ?? string.Empty); }

        public static bool HasKey(string key)
        {
            Load();
            return key != null && s_Entries.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Load();
            if (key != null && s_Entries.Remove(key))
                Write();
        }

        public static void DeleteAll()
        {
            Load();
            s_Entries.Clear();
            Write();
        }

        /// <summary>
        /// Every set and delete has already written the file, so this only writes the same content
        /// again.
        /// </summary>
        public static void Save()
        {
            Load();
            Write();
        }

        private static bool Find(string key, char kind, out Entry e)
        {
            Load();
            if (key != null && s_Entries.TryGetValue(key, out e) && e.kind == kind)
                return true;
            e = default(Entry);
            return false;
        }

        private static void Set(string key, char kind, string value)
        {
            if (key == null)
                return;
            Load();
            s_Entries[key] = new Entry { kind = kind, value = value };
            // Each set rewrites the whole file at once, unlike Unity, which keeps changes in
            // memory until Save or a normal quit.
            Write();
        }

        // one entry a line: kind, key and value separated by tabs (\\, \t, \n, \r escaped)
        private static void Load()
        {
            if (s_Loaded)
                return;
            s_Loaded = true;
            s_Entries.Clear();
            try
            {
                if (!File.Exists(FilePath))
                    return;
                foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length != 3 || parts[0].Length != 1 || "ifs".IndexOf(parts[0][0]) < 0)
                        continue;
                    s_Entries[Unescape(parts[1])] = new Entry { kind = parts[0][0], value = Unescape(parts[2]) };
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("PlayerPrefs: cannot read " + FilePath + ": " + e.Message);
            }
        }

        private static void Write()
        {
            try
            {
                var sb = new StringBuilder();
                var keys = new List<string>(s_Entries.Keys);
                keys.Sort(StringComparer.Ordinal);
                foreach (string key in keys)
                {
                    Entry e = s_Entries[key];
                    sb.Append(e.kind).Append('\t').Append(Escape(key)).Append('\t').Append(Escape(e.value)).Append('\n');
                }
                string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("PlayerPrefs: cannot write " + FilePath + ": " + e.Message);
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0)
                return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
