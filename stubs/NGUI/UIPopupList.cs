// Stand-in for NGUI's UIPopupList: a drop-down list of strings; keeps the items and the chosen value, runs onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
    // the popup list whose onChange list runs right now
    public static UIPopupList current;

    public List<string> items = new List<string>();

    // the label that shows the chosen value (localized if isLocalized)
    public UILabel textLabel;
    public bool isLocalized = false;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mSelectedItem;

    // as NGUI: setting a different value (in code or by the player) runs onChange
    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            if (mSelectedItem == null) return;
            UpdateLabel();
            TriggerCallbacks();
        }
    }

    // as NGUI: at the start the first item is chosen if none is, and onChange runs with the value
    void Start()
    {
        if (string.IsNullOrEmpty(mSelectedItem))
        {
            if (items.Count > 0) value = items[0];
        }
        else
        {
            string s = mSelectedItem;
            mSelectedItem = null;
            value = s;
        }
    }

    // a language change updates the shown text
    void OnLocalize(Localization loc)
    {
        UpdateLabel();
    }

    void UpdateLabel()
    {
        if (textLabel != null && mSelectedItem != null)
            textLabel.text = isLocalized ? Localization.instance.Get(mSelectedItem) : mSelectedItem;
    }

    void TriggerCallbacks()
    {
        UIPopupList old = current;
        current = this;
        try
        {
            EventDelegate.Execute(onChange);
        }
        finally
        {
            current = old;
        }
    }
}
