// Stand-in for NGUI's UILabel: a text widget that keeps its text and color.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField] string mText = string.Empty;

    public string text
    {
        get { return mText; }
        set { mText = value ?? string.Empty; }
    }
}
