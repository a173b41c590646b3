// Stand-in for Unity's player loop (UnityEngine): frames, the scripts' life cycle, Invoke timers, the destroy queue, scenes and the prefab root.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // What the host calls: it plays Unity's part.
    public static class Engine
    {
        private sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public float rate;
            public bool repeat;
            public long seq;
            public bool done;
        }

        private sealed class DelayedDestroy
        {
            public Object target;
            public double due;
        }

        private static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<DelayedDestroy> s_Delayed = new List<DelayedDestroy>();
        private static readonly Dictionary<string, Type> s_TypesByName = new Dictionary<string, Type>();
        private static long s_InvokeSeq;
        private static bool s_InFrame;
        private static int s_DeferDepth;
        private static string s_PendingScene;

        internal static GameObject prefabRootField;
        internal static string loadedLevelName = string.Empty;
        internal static bool isLoadingLevel;

        // Set by Application.Quit; the host ends after that frame.
        public static bool QuitRequested { get; set; }

        // An inactive object kept over scene loads; its children are the prefabs: they never wake and are not found
        // by Find or FindObjectOfType; Instantiate makes active root objects of them.
        public static GameObject PrefabRoot
        {
            get
            {
                if (ReferenceEquals(prefabRootField, null) || prefabRootField.destroyed)
                {
                    prefabRootField = new GameObject("__Prefabs");
                    prefabRootField.activeSelfField = false;
                    prefabRootField.dontDestroyOnLoad = true;
                }
                return prefabRootField;
            }
        }

        public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

        // The project's Script Execution Order: scripts of a type with a lower number get their per-frame messages
        // (FixedUpdate, Update, LateUpdate, OnGUI) before the others; the rest keep their creation order (0).
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

        // Loads a scene: destroys every root object not marked DontDestroyOnLoad, then runs the scene's builder.
        // Inside a frame it takes effect at the end of the frame; outside a frame at once. While the builder runs,
        // Awake/OnEnable wait, so the builder can set the inspector fields first (as a scene file would have them).
        public static void LoadScene(string name)
        {
            if (s_InFrame)
                RequestLoad(name);
            else
                DoLoadScene(name);
        }

        // Application.LoadLevel: at the end of the current frame (outside a frame: before the next one)
        internal static void RequestLoad(string name)
        {
            s_PendingScene = name;
            isLoadingLevel = true;
        }

        // The live root objects, without the prefab root, in creation order.
        public static GameObject[] RootObjects()
        {
            var result = new List<GameObject>();
            foreach (GameObject go in Registry.LiveGameObjects())
                if (ReferenceEquals(go.transformField.parentField, null) && !ReferenceEquals(go, prefabRootField))
                    result.Add(go);
            return result.ToArray();
        }

        // One frame: input edges, network, FixedUpdate steps (with physics), Start, Update, OnMouse*, Invoke timers,
        // LateUpdate, the cameras' render (OnPreRender/OnPostRender), OnGUI, then the destroys of this frame and a
        // pending scene load.
        public static void Frame()
        {
            if (s_InFrame)
                throw new InvalidOperationException("Engine.Frame is already running");
            s_InFrame = true;
            try
            {
                // what the host did between frames counts as done in the last frame: its destroys and scene load
                // take effect now
                EndOfFrame();
                Time.BeginFrame();
                Input.BeginFrame();
                Guard(Network.InternalFrame);
                RunStarts();
                double step = Math.Round((double)Time.fixedDeltaTime, 6);
                int steps = 0;
                while (step > 0 && Time.fixedTimeD + step <= Time.timeD + 1e-7)
                {
                    Time.fixedTimeD += step;
                    Time.inFixedStep = true;
                    try
                    {
                        RunPhase(Messages.FixedUpdate);
                        Guard(Physics.InternalFixedStep);
                    }
                    finally
                    {
                        Time.inFixedStep = false;
                    }
                    // After 100 fixed steps in one frame, the rest of the lag is dropped by moving
                    // fixed time up to frame time. Unity has no such step count; it bounds
                    // catch-up through Time.maximumDeltaTime instead.
                    if (++steps >= 100)
                    {
                        Time.fixedTimeD = Time.timeD;
                        break;
                    }
                }
                RunStarts();
                RunPhase(Messages.Update);
                // OnMouse* messages go out after Update here, which differs from Unity, where they
                // come after the physics steps and before Update.
                Guard(Physics.InternalMouseStep);
                RunInvokes();
                RunPhase(Messages.LateUpdate);
                Guard(Camera.InternalRender);
                Guard(GUI.InternalBeginFrame);
                // OnGUI is called once per frame here. Unity calls it several times per frame: at
                // least once for layout and once for repaint, and again for each input event.
                RunPhase(Messages.OnGUI);
                EndOfFrame();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        // Sends OnApplicationQuit to every script and saves the PlayerPrefs (as Unity does when the player quits).
        public static void Shutdown()
        {
            // Only OnApplicationQuit is sent here, because no object is disabled or destroyed.
            // OnDisable and OnDestroy therefore never follow, unlike Unity, which sends them to
            // the scripts as the player quits.
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.destroyed && mb.awoken && mb.go.activeInHierarchy)
                    Messages.Call(mb, Messages.Table(mb.GetType()).OnApplicationQuit);
            PlayerPrefs.Save();
        }

        // Forgets everything (objects, scenes, timers, time, input): for tests that start over.
        public static void Reset()
        {
            foreach (GameObject go in Registry.LiveGameObjects())
                if (!go.destroyed && ReferenceEquals(go.transformField.parentField, null))
                    DestroyNow(go);
            s_Scenes.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_Invokes.Clear();
            s_DestroyQueue.Clear();
            s_Delayed.Clear();
            s_PendingScene = null;
            s_DeferDepth = 0;
            prefabRootField = null;
            loadedLevelName = string.Empty;
            isLoadingLevel = false;
            QuitRequested = false;
            Registry.Clear();
            Time.Reset();
            Input.Reset();
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- life cycle ----

        internal static void Register(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        internal static Component CreateComponent(Type type)
        {
            return (Component)Activator.CreateInstance(type, true);
        }

        // Brings one script in line with its object: Awake once the object is active (unless a scene is being built),
        // then OnEnable/OnDisable as enabled and active change.
        internal static void RefreshComponent(MonoBehaviour mb)
        {
            if (mb.destroyed)
                return;
            if (!mb.awoken && s_DeferDepth == 0 && IsActive(mb))
            {
                mb.awoken = true;
                s_PendingStart.Add(mb);
                Messages.Call(mb, Messages.Table(mb.GetType()).Awake);
                if (mb.destroyed)
                    return;
            }
            bool want = mb.awoken && mb.enabledField && IsActive(mb);
            if (want != mb.enableState)
            {
                mb.enableState = want;
                MessageTable table = Messages.Table(mb.GetType());
                Messages.Call(mb, want ? table.OnEnable : table.OnDisable);
            }
        }

        private static bool IsActive(MonoBehaviour mb)
        {
            return !mb.dying && !mb.go.dying && mb.go.activeInHierarchy;
        }

        // after SetActive or a new parent: the scripts of the object and its children, parents first
        internal static void RefreshTree(GameObject go)
        {
            if (go.destroyed)
                return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                    RefreshComponent(mb);
            }
            foreach (Transform child in go.transformField.children.ToArray())
                RefreshTree(child.go);
        }

        // after a scene is built: the waiting Awake/OnEnable calls, in creation order
        private static void FlushDeferred()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                RefreshComponent(mb);
        }

        private static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                MonoBehaviour[] batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                bool any = false;
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.destroyed || mb.started)
                        continue;
                    if (!mb.enableState)
                    {
                        s_PendingStart.Add(mb);
                        continue;
                    }
                    mb.started = true;
                    any = true;
                    Messages.Call(mb, Messages.Table(mb.GetType()).Start);
                }
                if (!any)
                    break;
            }
        }

        private static void RunPhase(Func<MessageTable, MethodInfo> pick)
        {
            MonoBehaviour[] behaviours = s_Behaviours.ToArray();
            // Only the per-frame phases are sorted by ExecutionOrder. Awake and OnEnable
            // (RefreshComponent, FlushDeferred) and Start (RunStarts) keep creation order. Unity
            // applies Script Execution Order to those messages as well.
            if (ExecutionOrder.Count > 0)
                behaviours = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(behaviours,
                    mb => ExecutionOrder.TryGetValue(mb.GetType(), out int order) ? order : 0));
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.destroyed || !mb.started || !mb.enableState)
                    continue;
                MethodInfo m = pick(Messages.Table(mb.GetType()));
                if (m != null)
                    Messages.Call(mb, m);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate, bool repeat)
        {
            s_Invokes.Add(new InvokeEntry
            {
                target = mb,
                method = method,
                due = Time.timeD + Math.Max(0f, time),
                rate = rate,
                repeat = repeat,
                seq = ++s_InvokeSeq
            });
        }

        internal static void CancelInvokes(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (ReferenceEquals(e.target, mb) && (method == null || e.method == method))
                    e.done = true;
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (!e.done && ReferenceEquals(e.target, mb) && (method == null || e.method == method))
                    return true;
            return false;
        }

        // the due calls in time order; calls added meanwhile wait for the next frame
        private static void RunInvokes()
        {
            long cutoff = s_InvokeSeq;
            double now = Time.timeD + 1e-7;
            while (true)
            {
                InvokeEntry next = null;
                foreach (InvokeEntry e in s_Invokes)
                    if (!e.done && e.seq <= cutoff && e.due <= now
                        && (next == null || e.due < next.due || (e.due == next.due && e.seq < next.seq)))
                        next = e;
                if (next == null)
                    break;
                if (next.target.destroyed)
                {
                    next.done = true;
                    continue;
                }
                if (!next.repeat)
                    next.done = true;
                else if (next.rate > 0f)
                    next.due += next.rate;
                else
                {
                    next.due = Time.timeD;
                    next.seq = ++s_InvokeSeq;
                }
                MethodInfo m = Messages.Find(next.target.GetType(), next.method);
                if (m == null)
                    Debug.LogError("Trying to Invoke method: " + next.target.GetType().Name + "." + next.method + " couldn't be called.");
                else
                    Messages.Call(next.target, m);
            }
            s_Invokes.RemoveAll(e => e.done);
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            if (t > 0f)
                s_Delayed.Add(new DelayedDestroy { target = obj, due = Time.timeD + t });
            else if (!s_DestroyQueue.Exists(o => ReferenceEquals(o, obj)))
                s_DestroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            if (obj is GameObject)
                DestroyGameObject((GameObject)obj);
            else if (obj is Transform)
                Debug.LogError("Can't destroy Transform component of '" + obj.name
                    + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component)
                DestroyComponent((Component)obj);
            else
                obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (ReferenceEquals(c.go, null) || c.go.dying)
                return;
            c.dying = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                RefreshComponent(mb);
                if (mb.awoken && !mb.destroyed)
                    Messages.Call(mb, Messages.Table(mb.GetType()).OnDestroy);
            }
            if (c.destroyed)
                return;
            Remove(c);
            c.go.components.RemoveAll(x => ReferenceEquals(x, c));
            Registry.MarkDirty();
        }

        private static void DestroyGameObject(GameObject root)
        {
            if (root.dying)
                return;
            var all = new List<GameObject>();
            Collect(root.transformField, all);
            foreach (GameObject go in all)
                go.dying = true;
            foreach (GameObject go in all)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour)
                        RefreshComponent((MonoBehaviour)c);
            foreach (GameObject go in all)
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.awoken && !mb.destroyed)
                        Messages.Call(mb, Messages.Table(mb.GetType()).OnDestroy);
                }
            root.transformField.SetParentRaw(null);
            foreach (GameObject go in all)
            {
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed)
                        Remove(c);
                go.destroyed = true;
            }
            Registry.MarkDirty();
        }

        private static void Collect(Transform t, List<GameObject> all)
        {
            all.Add(t.go);
            foreach (Transform child in t.children)
                Collect(child, all);
        }

        private static void Remove(Component c)
        {
            try
            {
                c.OnRemoved();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            c.destroyed = true;
        }

        private static void ProcessDestroys()
        {
            double now = Time.timeD + 1e-7;
            s_Delayed.Sort((a, b) => a.due.CompareTo(b.due));
            foreach (DelayedDestroy d in s_Delayed.ToArray())
                if (d.due <= now)
                {
                    s_Delayed.Remove(d);
                    ScheduleDestroy(d.target, 0f);
                }
            int guard = 0;
            while (s_DestroyQueue.Count > 0 && guard++ < 100000)
            {
                Object obj = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            s_Delayed.RemoveAll(d => d.target.destroyed);
        }

        private static void EndOfFrame()
        {
            ProcessDestroys();
            if (s_PendingScene != null)
            {
                string name = s_PendingScene;
                s_PendingScene = null;
                DoLoadScene(name);
            }
            s_Behaviours.RemoveAll(mb => mb.destroyed);
            Registry.Compact();
        }

        // ---- scenes ----

        private static void DoLoadScene(string name)
        {
            Action build;
            if (name == null || !s_Scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                isLoadingLevel = s_PendingScene != null;
                return;
            }
            isLoadingLevel = true;
            ProcessDestroys();
            foreach (GameObject root in RootObjects())
                if (!root.dontDestroyOnLoad && !root.destroyed)
                    DestroyNow(root);
            s_DestroyQueue.RemoveAll(o => o.destroyed);
            loadedLevelName = name;
            s_DeferDepth++;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_DeferDepth--;
            }
            if (s_DeferDepth == 0)
                FlushDeferred();
            isLoadingLevel = s_PendingScene != null;
        }

        // ---- types by name (AddComponent(string)) ----

        internal static Type FindComponentType(string name)
        {
            Type found;
            if (s_TypesByName.TryGetValue(name, out found))
                return found;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                    if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t))
                    {
                        found = t;
                        break;
                    }
                if (found != null)
                    break;
            }
            if (found != null)
                s_TypesByName[name] = found;
            return found;
        }
    }

    // All live GameObjects and components, in creation order.
    internal static class Registry
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Component> s_Components = new List<Component>();
        private static bool s_Dirty;

        internal static void Add(GameObject go) { s_GameObjects.Add(go); }

        internal static void Add(Component c)
        {
            s_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
                Engine.Register(mb);
        }

        internal static void MarkDirty() { s_Dirty = true; }

        internal static void Compact()
        {
            if (!s_Dirty)
                return;
            s_Dirty = false;
            s_GameObjects.RemoveAll(go => go.destroyed);
            s_Components.RemoveAll(c => c.destroyed);
        }

        internal static void Clear()
        {
            s_GameObjects.Clear();
            s_Components.Clear();
            s_Dirty = false;
        }

        // a snapshot: live objects, prefabs included
        internal static List<GameObject> LiveGameObjects()
        {
            var result = new List<GameObject>(s_GameObjects.Count);
            foreach (GameObject go in s_GameObjects)
                if (!go.destroyed)
                    result.Add(go);
            return result;
        }

        // read-only walk over the live objects (no callbacks may run meanwhile)
        internal static IEnumerable<GameObject> EachGameObject()
        {
            foreach (GameObject go in s_GameObjects)
                if (!go.destroyed)
                    yield return go;
        }

        internal static bool IsPrefab(GameObject go)
        {
            GameObject root = Engine.prefabRootField;
            if (ReferenceEquals(root, null))
                return false;
            for (Transform t = go.transformField; !ReferenceEquals(t, null); t = t.parentField)
                if (ReferenceEquals(t.go, root))
                    return true;
            return false;
        }

        // live components of type T on active objects (with includeInactive: on any object but the prefabs)
        internal static List<T> AllComponents<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            foreach (Component c in s_Components.ToArray())
            {
                if (c.destroyed || !(c is T))
                    continue;
                if (includeInactive ? IsPrefab(c.go) : !c.go.activeInHierarchy)
                    continue;
                result.Add((T)(object)c);
            }
            return result;
        }

        // FindObjectOfType(s): GameObjects and components of that type on active objects
        internal static List<Object> FindAll(Type type, bool firstOnly)
        {
            var result = new List<Object>();
            if (type.IsAssignableFrom(typeof(GameObject)))
                foreach (GameObject go in s_GameObjects)
                    if (!go.destroyed && go.activeInHierarchy)
                    {
                        result.Add(go);
                        if (firstOnly)
                            return result;
                    }
            foreach (Component c in s_Components)
                if (!c.destroyed && type.IsInstanceOfType(c) && c.go.activeInHierarchy)
                {
                    result.Add(c);
                    if (firstOnly)
                        return result;
                }
            return result;
        }
    }

    // The messages of a script type, found once by reflection.
    internal sealed class MessageTable
    {
        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;
    }

    // Messages by method name: the most derived method of that name (private and inherited too), 0 or 1 argument.
    internal static class Messages
    {
        private const BindingFlags Declared =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, MessageTable> s_Tables = new Dictionary<Type, MessageTable>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_NoArg = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<(Type, string, Type, bool), MethodInfo> s_Send =
            new Dictionary<(Type, string, Type, bool), MethodInfo>();

        internal static readonly Func<MessageTable, MethodInfo> FixedUpdate = t => t.FixedUpdate;
        internal static readonly Func<MessageTable, MethodInfo> Update = t => t.Update;
        internal static readonly Func<MessageTable, MethodInfo> LateUpdate = t => t.LateUpdate;
        internal static readonly Func<MessageTable, MethodInfo> OnGUI = t => t.OnGUI;

        internal static MessageTable Table(Type type)
        {
            MessageTable table;
            if (!s_Tables.TryGetValue(type, out table))
            {
                table = new MessageTable
                {
                    Awake = Find(type, "Awake"),
                    OnEnable = Find(type, "OnEnable"),
                    Start = Find(type, "Start"),
                    FixedUpdate = Find(type, "FixedUpdate"),
                    Update = Find(type, "Update"),
                    LateUpdate = Find(type, "LateUpdate"),
                    OnGUI = Find(type, "OnGUI"),
                    OnDisable = Find(type, "OnDisable"),
                    OnDestroy = Find(type, "OnDestroy"),
                    OnApplicationQuit = Find(type, "OnApplicationQuit")
                };
                s_Tables[type] = table;
            }
            return table;
        }

        // the most derived parameterless method of that name (any return type)
        internal static MethodInfo Find(Type type, string name)
        {
            MethodInfo found;
            if (s_NoArg.TryGetValue((type, name), out found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Declared))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0)
                    {
                        found = m;
                        break;
                    }
                if (found != null)
                    break;
            }
            s_NoArg[(type, name)] = found;
            return found;
        }

        // the method SendMessage calls: with a value, a one-parameter overload taking it (exact type first), else a
        // parameterless one; in the most derived class that has a fitting one
        private static MethodInfo FindForSend(Type type, string name, object value, bool hasValue)
        {
            Type valueType = value == null ? null : value.GetType();
            MethodInfo found;
            if (s_Send.TryGetValue((type, name, valueType, hasValue), out found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo exact = null, assignable = null, none = null;
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0)
                        none = none ?? m;
                    else if (ps.Length == 1 && hasValue)
                    {
                        Type p = ps[0].ParameterType;
                        if (valueType != null && p == valueType)
                            exact = exact ?? m;
                        else if (valueType != null ? p.IsAssignableFrom(valueType)
                            : (!p.IsValueType || Nullable.GetUnderlyingType(p) != null))
                            assignable = assignable ?? m;
                    }
                }
                found = exact ?? assignable ?? none;
                if (found != null)
                    break;
            }
            s_Send[(type, name, valueType, hasValue)] = found;
            return found;
        }

        // SendMessage on one object: true if some script has the method
        internal static bool Send(GameObject go, string name, object value, bool hasValue)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed)
                    continue;
                MethodInfo m = FindForSend(mb.GetType(), name, value, hasValue);
                if (m == null)
                    continue;
                received = true;
                Call(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            return received;
        }

        // calls a message; an exception is logged and the engine goes on (as Unity)
        internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args = null)
        {
            if (m == null)
                return;
            try
            {
                // The return value is dropped. A Start or other message declared as IEnumerator
                // therefore only creates its iterator, and its body never runs. Unity runs such a
                // message as a coroutine.
                m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
