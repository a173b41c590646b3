// Stand-in for NGUI's UIButton: a clickable widget; runs its onClick list when clicked while enabled.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    // the button whose onClick list runs right now
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    // the widget object NGUI tints (this one by default) and the colors; kept, nothing is drawn
    public GameObject tweenTarget;
    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    [SerializeField] Color mDefaultColor = Color.white;
    bool mInitDone = false;

    public Color defaultColor
    {
        get
        {
            Init();
            return mDefaultColor;
        }
        set
        {
            Init();
            mDefaultColor = value;
        }
    }

    // as NGUI: a button with a collider is enabled when the component and its collider are;
    // setting it switches the collider (so that no event reaches the object), or the component if there is none
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            else enabled = value;
            UpdateColor(value);
        }
    }

    void Awake() { Init(); }

    void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        UIWidget w = tweenTarget.GetComponent<UIWidget>();
        if (w != null) mDefaultColor = w.color;
    }

    void UpdateColor(bool on)
    {
        Init();
        if (tweenTarget == null) return;
        UIWidget w = tweenTarget.GetComponent<UIWidget>();
        if (w != null) w.color = on ? mDefaultColor : disabledColor;
    }

    void OnClick()
    {
        if (!isEnabled || UICamera.IsBlocked(gameObject)) return;
        UIButton old = current;
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = old;
        }
    }
}
