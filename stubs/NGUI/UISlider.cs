// Stand-in for NGUI's UISlider: a slider or progress bar from 0 to 1; keeps its value and runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    // the slider whose onChange list runs right now
    public static UISlider current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] float rawValue = 1f;

    public float value
    {
        get { return rawValue; }
        set { Set(value, false); }
    }

    // as NGUI: onChange runs once at the start with the starting value
    void Start() { Set(rawValue, true); }

    void Set(float input, bool force)
    {
        float val = Mathf.Clamp01(input);
        if (val < 0.001f) val = 0f;
        if (!force && val == rawValue) return;
        rawValue = val;

        UISlider old = current;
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
