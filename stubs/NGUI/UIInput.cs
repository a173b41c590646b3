// Stand-in for NGUI's UIInput: a text field; keeps its value and focus, runs onChange and onSubmit.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    // the input whose onChange or onSubmit list runs right now
    public static UIInput current;
    // the input that has the keyboard focus
    public static UIInput selection;

    // the label that shows the text
    public UILabel label;
    // shown by the label while the value is empty and the field has no focus
    public string defaultText = string.Empty;

    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mValue = string.Empty;

    // as NGUI: setting a different value updates the label and runs onChange
    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null) value = string.Empty;
            if (mValue == value) return;
            mValue = value;
            UpdateLabel();
            Execute(onChange);
        }
    }

    // whether the field has the keyboard focus; setting it selects or deselects the field
    public bool isSelected
    {
        get { return selection == this; }
        set
        {
            if (value)
            {
                UICamera.selectedObject = gameObject;
                selection = this;
            }
            else if (isSelected)
            {
                selection = null;
                if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
            }
            UpdateLabel();
        }
    }

    void Start() { UpdateLabel(); }

    void OnDisable()
    {
        if (isSelected) isSelected = false;
    }

    // NGUI's event system tells the field when it gets or loses the focus
    void OnSelect(bool isSelected)
    {
        if (isSelected) selection = this;
        else if (selection == this) selection = null;
        UpdateLabel();
    }

    // what pressing Enter in the field does: runs onSubmit (with current set), then the field loses the focus
    public void Submit()
    {
        if (!enabled || !gameObject.activeInHierarchy) return;
        Execute(onSubmit);
        if (isSelected) isSelected = false;
    }

    void Execute(List<EventDelegate> list)
    {
        UIInput old = current;
        current = this;
        try
        {
            EventDelegate.Execute(list);
        }
        finally
        {
            current = old;
        }
    }

    void UpdateLabel()
    {
        if (label == null) return;
        if (string.IsNullOrEmpty(mValue) && !isSelected) label.text = defaultText;
        else label.text = mValue;
    }
}
