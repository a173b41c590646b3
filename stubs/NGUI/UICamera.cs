// Stand-in for NGUI's UICamera: the UI camera and the event rules (a disabled collider or button gets no events).
using UnityEngine;

public class UICamera : MonoBehaviour
{
    // the camera that handles the UI; the host may set it (the first UICamera's camera otherwise)
    public static Camera currentCamera;

    static GameObject mSelected;

    void Awake()
    {
        if (currentCamera == null) currentCamera = GetComponent<Camera>();
    }

    void OnDestroy()
    {
        if (currentCamera != null && currentCamera.gameObject == gameObject) currentCamera = null;
    }

    // the object with the keyboard focus (an input field); changing it sends OnSelect(false) / OnSelect(true)
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            GameObject old = mSelected;
            mSelected = value;
            if (old != null) old.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
            if (mSelected != null && mSelected == value) mSelected.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
        }
    }

    // whether NGUI would pass events to this object: active, no disabled collider, no disabled UIButton
    public static bool IsInteractive(GameObject go)
    {
        return go != null && go.activeInHierarchy && !IsBlocked(go);
    }

    // a disabled collider (what UIButton.isEnabled = false does in NGUI) or a disabled UIButton blocks all events
    internal static bool IsBlocked(GameObject go)
    {
        if (go == null) return true;
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled) return true;
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) return true;
        return false;
    }

    // sends an event message (OnClick, OnPress, OnHover, OnSelect, ...) to the object as NGUI's event system would:
    // nothing reaches an object that is inactive or blocked
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (!IsInteractive(go)) return;
        if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}
