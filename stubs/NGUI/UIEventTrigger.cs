// Stand-in for NGUI's UIEventTrigger: runs delegate lists on the events its object receives.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    // the trigger whose list runs right now
    public static UIEventTrigger current;

    public List<EventDelegate> onHoverOver = new List<EventDelegate>();
    public List<EventDelegate> onHoverOut = new List<EventDelegate>();
    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();
    public List<EventDelegate> onSelect = new List<EventDelegate>();
    public List<EventDelegate> onDeselect = new List<EventDelegate>();
    public List<EventDelegate> onClick = new List<EventDelegate>();

    void OnHover(bool isOver) { Run(isOver ? onHoverOver : onHoverOut); }

    void OnPress(bool pressed) { Run(pressed ? onPress : onRelease); }

    void OnSelect(bool selected) { Run(selected ? onSelect : onDeselect); }

    void OnClick() { Run(onClick); }

    void Run(List<EventDelegate> list)
    {
        if (!enabled || UICamera.IsBlocked(gameObject)) return;
        // NGUI ignores an event that arrives while any trigger's list is running. This stub runs
        // the nested list and then restores the outer trigger.
        UIEventTrigger old = current;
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
}
