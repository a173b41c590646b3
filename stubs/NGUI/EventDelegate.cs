// Stand-in for NGUI's EventDelegate: a list of callbacks that a widget runs when its event happens.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    // set from a target and a method name (as the inspector does), or from a delegate;
    // target and name are serialized, so Instantiate copies them (pointing into the clone), as in NGUI
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [NonSerialized] Callback mCallback;

    public bool oneShot = false;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }
    public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

    public MonoBehaviour target { get { return mTarget; } }
    public string methodName { get { return mMethodName; } }

    public bool isValid
    {
        get { return mCallback != null || ((object)mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
    }

    void Set(Callback call)
    {
        mCallback = call;
        mTarget = call != null ? call.Target as MonoBehaviour : null;
        mMethodName = call != null ? call.Method.Name : null;
    }

    void Set(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
        mCallback = null;
    }

    // the callback: the delegate, or the target's parameterless method of that name (private and inherited too)
    Callback Get()
    {
        if (mCallback != null) return mCallback;
        if ((object)mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
        for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
        {
            // Only a method with no parameters is found, so a named method that takes arguments
            // ends in the error below. NGUI's EventDelegate can also call such methods, using
            // parameter values set in the inspector.
            MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, Type.EmptyTypes, null);
            if (m != null)
            {
                MonoBehaviour target = mTarget;
                mCallback = () => m.Invoke(target, null);
                return mCallback;
            }
        }
        Debug.LogError("EventDelegate: no method " + mMethodName + "() in " + mTarget.GetType().Name);
        return null;
    }

    public bool Execute()
    {
        Callback call = Get();
        if (call == null) return false;
        try
        {
            call();
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        return true;
    }

    bool Matches(Callback call)
    {
        if (call == null) return false;
        if (mCallback != null && mCallback.Equals(call)) return true;
        return ReferenceEquals(mTarget, call.Target) && mMethodName == call.Method.Name;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return !isValid;
        if (obj is Callback call) return Matches(call);
        if (obj is EventDelegate del)
        {
            if (mCallback != null && del.mCallback != null) return mCallback.Equals(del.mCallback);
            return ReferenceEquals(mTarget, del.mTarget) && mMethodName == del.mMethodName;
        }
        return false;
    }

    public override int GetHashCode() { return mMethodName != null ? mMethodName.GetHashCode() : 0; }

    public override string ToString()
    {
        if ((object)mTarget != null) return mTarget.GetType().Name + "." + mMethodName;
        return mMethodName ?? "[delegate]";
    }

    // runs every delegate of the list in order; one-shot delegates are removed after their run
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del != null)
            {
                del.Execute();
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot)
                {
                    list.RemoveAt(i);
                    continue;
                }
            }
            ++i;
        }
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        if (list == null) return false;
        foreach (EventDelegate del in list)
            if (del != null && del.isValid) return true;
        return false;
    }

    // the list holds only this callback afterwards
    public static void Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return;
        list.Clear();
        list.Add(new EventDelegate(callback));
    }

    public static void Add(List<EventDelegate> list, Callback callback) { Add(list, callback, false); }

    // adds the callback unless the list has it already
    public static void Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return;
        foreach (EventDelegate del in list)
            if (del != null && del.Matches(callback)) return;
        EventDelegate ed = new EventDelegate(callback);
        ed.oneShot = oneShot;
        list.Add(ed);
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev != null && ev.oneShot); }

    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list == null || ev == null) return;
        foreach (EventDelegate del in list)
            if (del != null && del.Equals(ev)) return;
        ev.oneShot = oneShot;
        list.Add(ev);
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i] != null && list[i].Matches(callback))
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
}
