// Stand-in for NGUI's Localization: texts by key in the current language, read from the game's Localization.txt.
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

// The file is Application.dataPath + "/Localization.txt", a plain CSV in UTF-8:
//   KEY,uk-en,ger-de                 first line: "KEY", then one language code a column
//   MUI-Won,You have won!,Du hast gewonnen!
// A field with a comma, a quote or a line break is quoted ("a, b"); a quote inside it is doubled ("").
// Empty lines and lines starting with "//" are skipped. A key that is missing (or has an empty text) gives the key itself.
public class Localization : MonoBehaviour
{
    static Localization mInstance;

    // the file's contents, shared by every Localization object: language codes and, per key, one text a language
    static string[] mLanguages;
    static Dictionary<string, string[]> mTable;
    static string mLanguage;
    static int mColumn = -1;
    static bool mQuiet;

    // the language chosen at the first start (later the saved choice, PlayerPrefs "Language", wins)
    public string startingLanguage = "uk-en";

    // the Localization in the scene; one is made (and kept across scenes) if there is none
    public static Localization instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = Object.FindObjectOfType(typeof(Localization)) as Localization;
                if (mInstance == null)
                {
                    GameObject go = new GameObject("_Localization");
                    Object.DontDestroyOnLoad(go);
                    mInstance = go.AddComponent<Localization>();
                }
            }
            return mInstance;
        }
    }

    // the path of the localization file
    public static string filePath { get { return Path.Combine(Application.dataPath, "Localization.txt"); } }

    // the language codes of the file, in its column order
    public static string[] knownLanguages
    {
        get
        {
            Load();
            return (string[])mLanguages.Clone();
        }
    }

    // the language in use ("uk-en", "ger-de"); setting another known one switches the texts, saves the choice
    // and sends OnLocalize(this) to every active object, as NGUI does
    public string currentLanguage
    {
        get { return mLanguage; }
        set
        {
            if (mLanguage == value) return;
            Load();
            int column = System.Array.IndexOf(mLanguages, value);
            if (string.IsNullOrEmpty(value) || column < 0)
            {
                // as NGUI: an unknown language leaves no texts (Get gives the keys)
                if (!string.IsNullOrEmpty(value)) Debug.LogWarning("Localization: unknown language " + value);
                mColumn = -1;
                PlayerPrefs.DeleteKey("Language");
                return;
            }
            mLanguage = value;
            mColumn = column;
            startingLanguage = value;
            PlayerPrefs.SetString("Language", value);
            if (!mQuiet) Broadcast("OnLocalize", this);
        }
    }

    void Awake()
    {
        if (mInstance == null || mInstance == this)
        {
            mInstance = this;
            DontDestroyOnLoad(gameObject);
            Load();
            string lang = PlayerPrefs.GetString("Language", startingLanguage);
            if (System.Array.IndexOf(mLanguages, lang) < 0) lang = startingLanguage;
            if (System.Array.IndexOf(mLanguages, lang) < 0 && mLanguages.Length > 0) lang = mLanguages[0];
            // the first choice sends no OnLocalize: the scene is still being built, its widgets localize at Start
            mQuiet = true;
            try { currentLanguage = lang; }
            finally { mQuiet = false; }
        }
        else
        {
            // as NGUI: only one Localization lives; a second one (a reloaded scene's) goes
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        if (mInstance == null) mInstance = this;
    }

    void OnDestroy()
    {
        if (mInstance == this) mInstance = null;
    }

    // the text of the key in the current language; the key itself if there is none
    public string Get(string key)
    {
        if (key == null) return null;
        Load();
        string[] texts;
        if (mColumn >= 0 && mTable.TryGetValue(key, out texts) && mColumn < texts.Length && !string.IsNullOrEmpty(texts[mColumn]))
            return texts[mColumn];
        return key;
    }

    // (re)reads the file; the host or a test may call it after pointing Application.dataPath elsewhere
    public static void Reload()
    {
        mLanguages = null;
        mTable = null;
        Load();
        mColumn = mLanguage != null ? System.Array.IndexOf(mLanguages, mLanguage) : -1;
    }

    static void Load()
    {
        if (mTable != null) return;
        mLanguages = new string[0];
        mTable = new Dictionary<string, string[]>();
        string path = filePath;
        if (!File.Exists(path))
        {
            Debug.LogWarning("Localization: no file " + path);
            return;
        }
        List<List<string>> rows = ParseCsv(File.ReadAllText(path, Encoding.UTF8));
        bool header = true;
        foreach (List<string> row in rows)
        {
            if (row.Count == 0 || (row.Count == 1 && row[0].Length == 0)) continue;
            if (row[0].StartsWith("//")) continue;
            if (header)
            {
                header = false;
                mLanguages = row.GetRange(1, row.Count - 1).ToArray();
                continue;
            }
            string[] texts = new string[mLanguages.Length];
            for (int i = 0; i < texts.Length && i + 1 < row.Count; ++i) texts[i] = row[i + 1];
            mTable[row[0]] = texts;
        }
    }

    // CSV rows: fields split by commas; a quoted field may hold commas, line breaks and doubled quotes
    static List<List<string>> ParseCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        bool wasQuoted = false;
        int i = 0;
        if (text.Length > 0 && text[0] == '\uFEFF') i = 1;
        for (; i < text.Length; ++i)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        ++i;
                    }
                    else quoted = false;
                }
                else field.Append(c);
            }
            else if (c == '"' && field.Length == 0 && !wasQuoted)
            {
                quoted = true;
                wasQuoted = true;
            }
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Clear();
                wasQuoted = false;
            }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
                row.Add(field.ToString());
                field.Clear();
                wasQuoted = false;
                rows.Add(row);
                row = new List<string>();
            }
            else field.Append(c);
        }
        if (field.Length > 0 || row.Count > 0 || wasQuoted)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }

    // sends the message to every active root object and its active children
    static void Broadcast(string message, object arg)
    {
        foreach (GameObject root in Engine.RootObjects())
            if (root != null && root.activeInHierarchy)
                root.BroadcastMessage(message, arg, SendMessageOptions.DontRequireReceiver);
    }
}
