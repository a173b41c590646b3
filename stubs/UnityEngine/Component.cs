// Stand-in for Unity's Component, Behaviour and MonoBehaviour (UnityEngine): shortcuts, enabled, Invoke timers.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool dying;

        public GameObject gameObject { get { return go; } }

        public Transform transform { get { return ReferenceEquals(go, null) ? null : go.transformField; } }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        internal override string GetName() { return ReferenceEquals(go, null) ? base.GetName() : go.name; }

        internal override void SetName(string value)
        {
            if (ReferenceEquals(go, null))
                base.SetName(value);
            else
                go.name = value;
        }

        public bool CompareTag(string tag) { return go.CompareTag(tag); }

        // called right after the component is attached (a clone: after its fields are copied)
        internal virtual void OnCreated() { }

        // called when the component (or its GameObject) is destroyed
        internal virtual void OnRemoved() { }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public Component GetComponent(string type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return go.GetComponents(type); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return go.GetComponentsInChildren(type, includeInactive); }

        public void SendMessage(string methodName) { go.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { go.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { go.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { go.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { go.BroadcastMessage(methodName, parameter, options); }

        public NetworkView networkView { get { return go.GetComponent<NetworkView>(); } }
        public Renderer renderer { get { return go.GetComponent<Renderer>(); } }
        public Collider collider { get { return go.GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return go.GetComponent<Rigidbody>(); } }
        public ParticleSystem particleSystem { get { return go.GetComponent<ParticleSystem>(); } }
        public AudioSource audio { get { return go.GetComponent<AudioSource>(); } }
        public Camera camera { get { return go.GetComponent<Camera>(); } }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        // toggling calls OnEnable/OnDisable on MonoBehaviours (once awake, on an active object)
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value)
                    return;
                enabledField = value;
                // Here a Behaviour that is not a MonoBehaviour only has its flag changed. In
                // Unity, disabling a built-in Behaviour such as a Camera or an AudioSource also
                // stops its work.
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null)
                    Engine.RefreshComponent(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableState;   // OnEnable was called and OnDisable not since

        /// <summary>
        /// In Unity, false skips the GUI layout pass before OnGUI; this class itself only stores
        /// the value.
        /// </summary>
        public bool useGUILayout { get; set; } = true;

        // calls the method (private, inherited, virtual; any return type) after time seconds of game time
        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, 0f, false); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.AddInvoke(this, methodName, time, repeatRate, true);
        }

        public void CancelInvoke() { Engine.CancelInvokes(this, null); }

        public void CancelInvoke(string methodName) { Engine.CancelInvokes(this, methodName); }

        public bool IsInvoking() { return Engine.IsInvoking(this, null); }

        public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }
}
