// Stand-in for NGUI's UITooltip: the one tooltip on screen; keeps its text (shown in its label, if it has one).
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    static UITooltip mInstance;
    static string mText;

    // the label the tooltip text goes to
    public UILabel text;

    // the text shown now (null or empty: no tooltip)
    public static string currentText { get { return mText; } }

    // whether a tooltip is shown
    public static bool isVisible { get { return !string.IsNullOrEmpty(mText); } }

    void Awake() { mInstance = this; }

    void OnDestroy()
    {
        if (mInstance == this) mInstance = null;
    }

    // shows the text as the tooltip; null or empty hides it
    public static void ShowText(string tooltipText)
    {
        mText = tooltipText;
        if (mInstance != null && mInstance.text != null) mInstance.text.text = tooltipText ?? string.Empty;
    }
}
