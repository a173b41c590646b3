// Stand-in for Unity's GameObject (UnityEngine): components, activation, messages and Find, plain C#.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // in add order; the Transform is first
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformField;
        internal bool activeSelfField = true;
        internal bool dontDestroyOnLoad;
        internal bool dying;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transformField = new Transform();
            Attach(transformField);
            Registry.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform { get { return transformField; } }

        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return m_Tag; }
            // Any string is taken here and null becomes "Untagged", unlike Unity, which rejects a
            // tag not defined in the project's tag list with an error.
            set { m_Tag = value ?? "Untagged"; }
        }

        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf { get { return activeSelfField; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformField; !ReferenceEquals(t, null); t = t.parentField)
                    if (!t.go.activeSelfField)
                        return false;
                return true;
            }
        }

        // active counting only the owners up to (not including) the prefab root: what a prefab is "in itself"
        internal bool activeInTree
        {
            get
            {
                for (Transform t = transformField; !ReferenceEquals(t, null); t = t.parentField)
                {
                    if (ReferenceEquals(t.go, Engine.prefabRootField))
                        return true;
                    if (!t.go.activeSelfField)
                        return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value)
                return;
            activeSelfField = value;
            Engine.RefreshTree(this);
        }

        /// <summary>
        /// A plain string comparison: an undefined tag just gives false here, where Unity also logs
        /// an error that the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Registry.Add(c);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + (componentType == null ? "null" : componentType.Name));
                return null;
            }
            if (componentType == typeof(Transform))
                return transformField;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
            Component c = Engine.CreateComponent(componentType);
            Attach(c);
            c.OnCreated();
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
                Engine.RefreshComponent(mb);
            return c;
        }

        public Component AddComponent(string className)
        {
            Type t = Engine.FindComponentType(className);
            if (t == null)
            {
                Debug.LogError("AddComponent asking for invalid type: " + className);
                return null;
            }
            return AddComponent(t);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T && !c.destroyed)
                    return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (c.GetType().Name == type && !c.destroyed)
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component c in components)
                if (c is T && !c.destroyed)
                    result.Add((T)(object)c);
            return result.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            var result = new List<Component>();
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    result.Add(c);
            return result.ToArray();
        }

        // this object and its children, depth first; active ones only (as Unity, counting a prefab by itself)
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public Component GetComponentInChildren(Type type)
        {
            Component[] all = GetComponentsInChildren(type, false);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            foreach (Component c in ComponentsInChildren(includeInactive))
                if (c is T)
                    result.Add((T)(object)c);
            return result.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            foreach (Component c in ComponentsInChildren(includeInactive))
                if (type.IsInstanceOfType(c))
                    result.Add(c);
            return result.ToArray();
        }

        private List<Component> ComponentsInChildren(bool includeInactive)
        {
            var result = new List<Component>();
            if (includeInactive || activeInTree)
                Collect(transformField, includeInactive, result);
            return result;
        }

        private static void Collect(Transform t, bool includeInactive, List<Component> result)
        {
            foreach (Component c in t.go.components)
                if (!c.destroyed)
                    result.Add(c);
            foreach (Transform child in t.children)
                if (!child.destroyed && (includeInactive || child.go.activeSelfField))
                    Collect(child, includeInactive, result);
        }

        // ---- shortcuts ----

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }

        // ---- messages: by method name on every MonoBehaviour of this object (not sent to inactive objects) ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver, false); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver, true); }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options, false); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            SendMessage(methodName, value, options, true);
        }

        private void SendMessage(string methodName, object value, SendMessageOptions options, bool hasValue)
        {
            bool received = activeInHierarchy && Messages.Send(this, methodName, value, hasValue);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver, false); }

        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver, true); }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options, false); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            BroadcastMessage(methodName, parameter, options, true);
        }

        private void BroadcastMessage(string methodName, object value, SendMessageOptions options, bool hasValue)
        {
            bool received = false;
            if (activeInHierarchy)
                received = Broadcast(transformField, methodName, value, hasValue);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        private static bool Broadcast(Transform t, string methodName, object value, bool hasValue)
        {
            if (t.destroyed || !t.go.activeSelfField)
                return false;
            bool received = Messages.Send(t.go, methodName, value, hasValue);
            foreach (Transform child in t.children.ToArray())
                received |= Broadcast(child, methodName, value, hasValue);
            return received;
        }

        // ---- finding ----

        // "a/b" paths; a leading "/" means a root object; active objects only (prefabs are never found)
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            bool rooted = name[0] == '/';
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Registry.EachGameObject())
                if (go.activeInHierarchy && Matches(go.transformField, parts, rooted))
                    return go;
            return null;
        }

        private static bool Matches(Transform t, string[] parts, bool rooted)
        {
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.go.name != parts[i])
                    return false;
                t = t.parentField;
            }
            return !rooted || t == null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// An undefined tag just finds nothing and gives null here, unlike Unity, which throws an
        /// exception for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Registry.EachGameObject())
                if (go.m_Tag == tag && go.activeInHierarchy)
                    return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var result = new List<GameObject>();
            foreach (GameObject go in Registry.EachGameObject())
                if (go.m_Tag == tag && go.activeInHierarchy)
                    result.Add(go);
            return result.ToArray();
        }
    }
}
