// Stand-in for NGUI's UIToggle: a checkbox or radio button; keeps its value and runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    // the active toggles (for groups)
    static List<UIToggle> list = new List<UIToggle>();

    // the toggle whose onChange list runs right now
    public static UIToggle current;

    // toggles of the same group (not 0) are radio buttons: one of them is on
    public int group = 0;
    // shown when on (its alpha is 1 when on, 0 when off)
    public UIWidget activeSprite;
    public bool startsActive = false;
    public bool optionCanBeNone = false;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive = true;
    bool mStarted = false;

    // as NGUI: before Start it only records the starting state; afterwards a change runs onChange
    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (group == 0 || value || optionCanBeNone || !mStarted) Set(value);
        }
    }

    void OnEnable() { list.Add(this); }

    void OnDisable() { list.Remove(this); }

    // as NGUI: the starting state is set and onChange runs
    void Start()
    {
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    void OnClick()
    {
        if (enabled && !UICamera.IsBlocked(gameObject)) value = !value;
    }

    void Set(bool state)
    {
        if (!mStarted)
        {
            mIsActive = state;
            startsActive = state;
            if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
            return;
        }
        if (mIsActive == state) return;

        // switch off the others of the group
        if (group != 0 && state)
        {
            for (int i = 0, imax = list.Count; i < imax; )
            {
                UIToggle cb = list[i];
                if (cb == null)
                {
                    // destroyed without OnDisable
                    list.RemoveAt(i);
                    imax = list.Count;
                    continue;
                }
                if (cb != this && cb.group == group) cb.Set(false);
                if (list.Count != imax)
                {
                    imax = list.Count;
                    i = 0;
                }
                else ++i;
            }
        }

        mIsActive = state;
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;

        UIToggle old = current;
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
