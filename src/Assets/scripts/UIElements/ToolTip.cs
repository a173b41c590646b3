using System;
using System.Text.RegularExpressions;
using UnityEngine;


/// <summary>
/// Simple example script of how a tooltip can be shown when the mouse hovers over some object.
/// </summary>
public class ToolTip : MonoBehaviour
{
    [SerializeField] private string toolTip;
    public bool parseValues;

    // fuer einen internen SliderWert ggf ausgeben.
    private UISlider slider;

    // Description of an element
    private string toolTipText;

    // The key used with the localization class
    private string key;

    // Optional parameters for the parsed text
    private string[] values = new string[0];

    // Store language in order to avoid unnecessary updates
    private string mLanguage;

    // Whether the text has been localized
    private bool mStarted = false;


    /// <summary>
    /// The default text of the ToolTip.
    /// </summary>

    public String Text
    {
        get { return toolTip; }
        set
        {
            toolTip = value;

            toolTipText = toolTip;

            // Cleared so OnLocalize localizes again even when the language has not changed.
            mLanguage = string.Empty;

            if (string.IsNullOrEmpty(toolTip))
            {
                key = gameObject.name;
            }
            else if (parseValues)
            {
                // "MUI-Cost|50" gives key "MUI-Cost" and values[1] "50".
                values = toolTip.Split('|');
                key = values[0];
            }
            else
            {
                key = toolTip;
            }

            mStarted = true;

            if (Localization.instance != null)
            {
                OnLocalize(Localization.instance);
            }
        }
    }


    public String ParsedText
    {
        get { return toolTipText; }
        set { toolTipText = value; }
    }


    // fuer einen internen SliderWert ggf ausgeben.
    private void Start()
    {
        slider = gameObject.GetComponent<UISlider>();

        if (slider)
        {
            // Runs every 10 seconds, first now. ToString("F2") follows the current culture, so 0.5
            // shows "(50.00%)" or "(50,00%)".
            InvokeRepeating("UpdateSliderVal", 0f, 10f);
        }

        Text = toolTip;
    }


    private void OnEnable()
    {
        // On the first enable this runs before Start, so the text is localized early.
        if (mStarted == false && toolTip != string.Empty)
        {
            Text = toolTip;
        }
    }


    private void Update()
    {
    }


    void OnDestroy()
    {
        CancelInvoke();
    }

    void UpdateSliderVal()
    {
        toolTipText = Text + " (" + (slider.value * 100f).ToString("F2") + "%)";
    }



    /// MouseOver only for LevelEngine!
    private void OnMouseOver()
    {
        if (LevelEngine.Instance != null)
        {
            LevelEngine.IgnoreInputs();
        }
    }


    private void OnHover(bool isOver)
    {
        if (isOver == true && UITooltip.isVisible == true)
        {
            UITooltip.ShowText(toolTipText);
        }
    }


    void OnTooltip()
    {
        UITooltip.ShowText(toolTipText);
    }


    void OnLocalize(Localization loc)
    {
        if (mLanguage != loc.currentLanguage && mStarted == true)
        {
            mLanguage = loc.currentLanguage;

            toolTipText = loc.Get(key);
            if (slider)
            {
                // Keeps the localized text, not the key, as the base that UpdateSliderVal appends
                // the percentage to.
                toolTip = toolTipText;
            }

            if (parseValues == true)
            {
                toolTipText = Parse(toolTipText, values, loc);
            }
            else
            {
                toolTipText = Parse(toolTipText);
            }

        }
    }


    static public string Parse(string text, Localization loc)
    {
        string[] values = text.Split('|');
        return Parse(loc.Get(values[0]), values, loc);
    }

    static public string Parse(string text)
    {
        // new line should be less characters
        return text.Replace("[br]", "\n");
    }


    /// <summary>
    /// Index 0 is the key, so only [1] and up are replaced. Unlike the overload with Localization,
    /// leftover tags stay.
    /// </summary>
    static public string Parse(string text, string[] variables)
    {
        text = Parse(text);

        // Replace all variables
        for (int i = 1; i < variables.Length; ++i)
        {
            text = text.Replace("[" + i + "]", variables[i]);
        }
        return text;
    }


    /// <summary>
    /// Parse the variables embedded in the passed string.
    /// For example [0] then [1] and so on.
    /// You can also specify [L0] then [L1] and so on, which will take the specified input string at that index localize it and then substitute it into the destination string.
    /// </summary>
    static public string Parse(string text, string[] variables, Localization loc)
    {
        // Plain values go in first, then localized ones. For example, "Cost: [1] [L2]" with
        // {"k","50","MUI-Gold"} gives "Cost: 50 " plus Get("MUI-Gold").
        text = Parse(text);

        // Replace all variables
        for (int i = 1; i < variables.Length; ++i)
        {
            text = text.Replace("[" + i + "]", variables[i]);
        }

        for (int i = 1; i < variables.Length; ++i)
        {
            // check for localized variables, which should be embedded in the string as [L0] then [L1], and so on.
            if (text.IndexOf("[L" + i + "]") != -1)
            {
                text = text.Replace("[L" + i + "]", loc.Get(variables[i]));
            }
        }

        // Make sure there are no remaining variables set in the text. Unused variables should just be removed.
        text = Regex.Replace(text, @"\[L{0,1}[0-9]+\]", string.Empty);

        return text;
    }
}
