// Stand-in for NGUI's NGUITools: helpers to add UI children and play UI sounds (no sound is played here).
using UnityEngine;

public static class NGUITools
{
    // the last clip PlaySound was asked for (nothing is played)
    public static AudioClip lastSound;

    // as NGUI: nothing is played without a clip or at zero volume; returns the source that would play (none here)
    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
    {
        if (clip != null && volume > 0.01f) lastSound = clip;
        return null;
    }

    // an empty child object at the parent's origin, on the parent's layer
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        Attach(go, parent);
        return go;
    }

    // a copy of the prefab as a child at the parent's origin, on the parent's layer
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        Attach(go, parent);
        return go;
    }

    // a new child object named after the component type ("UISprite" -> "Sprite") with that component
    public static T AddChild<T>(GameObject parent) where T : Component
    {
        GameObject go = AddChild(parent);
        string name = typeof(T).Name;
        if (name.StartsWith("UI")) name = name.Substring(2);
        go.name = name;
        return go.AddComponent<T>();
    }

    static void Attach(GameObject go, GameObject parent)
    {
        if (go == null || parent == null) return;
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    // the component of type T on this object or the nearest parent
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        Transform t = go.transform;
        while (t != null)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
            t = t.parent;
        }
        return null;
    }
}
