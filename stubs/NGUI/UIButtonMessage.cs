// Stand-in for NGUI's UIButtonMessage: on the chosen event it sends functionName to the target (its own object as argument).
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger
    {
        OnClick,
        OnMouseOver,
        OnMouseOut,
        OnPress,
        OnRelease,
        OnDoubleClick,
    }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;
    public bool includeChildren = false;

    void OnHover(bool isOver)
    {
        if (Usable() && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) Send();
    }

    void OnPress(bool isPressed)
    {
        if (Usable() && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
    }

    void OnClick()
    {
        if (Usable() && trigger == Trigger.OnClick) Send();
    }

    void OnDoubleClick()
    {
        if (Usable() && trigger == Trigger.OnDoubleClick) Send();
    }

    bool Usable() { return enabled && !UICamera.IsBlocked(gameObject); }

    // as NGUI: target.SendMessage(functionName, gameObject, DontRequireReceiver); the own object if no target
    void Send()
    {
        if (string.IsNullOrEmpty(functionName)) return;
        if (target == null) target = gameObject;
        if (includeChildren)
        {
            Transform[] transforms = target.GetComponentsInChildren<Transform>();
            foreach (Transform t in transforms)
                t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }
}
