// Stand-in for NGUI's UILocalize: sets its label's text from Localization by key, at Start and on each language change.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    // the localization key
    public string key;

    string mLanguage;
    bool mStarted = false;

    // the key; setting it (as the game's scripts do) localizes the label at once
    public string Key
    {
        get { return key; }
        set
        {
            key = value;
            Localize();
        }
    }

    void OnLocalize(Localization loc)
    {
        if (mLanguage != loc.currentLanguage) Localize();
    }

    void OnEnable()
    {
        if (mStarted) Localize();
    }

    void Start()
    {
        mStarted = true;
        Localize();
    }

    // as NGUI: the label's text (or the input's default text, or the sprite's name) becomes the localized key;
    // without a key the label's text is the key
    public void Localize()
    {
        Localization loc = Localization.instance;
        UIWidget w = GetComponent<UIWidget>();
        UILabel lbl = w as UILabel;
        UISprite sp = w as UISprite;

        if (string.IsNullOrEmpty(mLanguage) && string.IsNullOrEmpty(key) && lbl != null) key = lbl.text;

        string val = string.IsNullOrEmpty(key) ? string.Empty : loc.Get(key);

        if (lbl != null)
        {
            UIInput input = NGUITools.FindInParents<UIInput>(lbl.gameObject);
            if (input != null && input.label == lbl) input.defaultText = val;
            else lbl.text = val;
        }
        else if (sp != null)
        {
            sp.spriteName = val;
            sp.MakePixelPerfect();
        }
        mLanguage = loc.currentLanguage;
    }
}
