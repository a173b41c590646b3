// Stand-in for Unity's Object (UnityEngine): "destroyed equals null", Destroy, Instantiate (clones whole hierarchies), FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSave = 4,
        NotEditable = 8,
        HideAndDontSave = 13
    }

    public class Object
    {
        private static int s_NextInstanceId;

        private int m_InstanceId = ++s_NextInstanceId;
        private string m_Name = string.Empty;

        // true once the object is destroyed: it then compares equal to null
        internal bool destroyed;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }

        internal virtual void SetName(string value) { m_Name = value ?? string.Empty; }

        public int GetInstanceID() { return m_InstanceId; }

        public override string ToString()
        {
            if (destroyed)
                return "null";
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return this == (Object)other;
        }

        public override int GetHashCode() { return m_InstanceId; }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            if (IsNull(x))
                return IsNull(y);
            if (IsNull(y))
                return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // a plain copy with its own instance id (Instantiate of objects that are neither GameObjects nor components)
        internal Object ShallowClone()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceId = ++s_NextInstanceId;
            copy.destroyed = false;
            return copy;
        }

        // Destroy takes effect at the end of the frame (or after t seconds of game time); then OnDestroy
        public static void Destroy(Object obj, float t = 0f) { Engine.ScheduleDestroy(obj, t); }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored in this stub, so both overloads destroy
        /// the same way, unlike Unity, which refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }

        /// <summary>
        /// Any GameObject, or a component's GameObject, is flagged here wherever it sits in the
        /// hierarchy, unlike Unity, which keeps only root GameObjects and warns for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
                go = ((Component)target).go;
            if (!ReferenceEquals(go, null))
                go.dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
        }

        // active objects only; prefabs are never found
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Registry.FindAll(type, true))
                return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type) { return Registry.FindAll(type, false).ToArray(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> found = Registry.FindAll(typeof(T), false);
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
                result[i] = (T)found[i];
            return result;
        }
    }

    // Instantiate: clones a GameObject hierarchy with every component. Copies what Unity serializes (public and
    // [SerializeField] fields, not [NonSerialized]); fields declared in this assembly (built-in components such as
    // Renderer or Collider, which carry no marks) are all copied. Arrays, lists and [Serializable] class instances are
    // deep-copied; references into the cloned hierarchy point to the clones, references outside stay.
    internal static class Cloner
    {
        private const BindingFlags FieldFlags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private const int MaxDepth = 10;

        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly object s_Skip = new object();

        internal static Object Instantiate(Object original, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject sourceRoot = original as GameObject;
            if (ReferenceEquals(sourceRoot, null) && original is Component)
                sourceRoot = ((Component)original).go;
            if (ReferenceEquals(sourceRoot, null))
            {
                // Objects that are neither GameObjects nor components, such as ScriptableObjects,
                // get a memberwise copy in this stub. Their arrays, lists and class instances stay
                // shared with the original, unlike Unity, which copies serialized fields into new
                // ones.
                Object copy = original.ShallowClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(sourceRoot, null, map, pairs);

            Transform src = sourceRoot.transform;
            Transform dst = root.transform;
            dst.SetLocalRaw(hasPose ? position : src.position, hasPose ? rotation : src.rotation, src.localScale);
            root.name = sourceRoot.name + "(Clone)";

            foreach (KeyValuePair<Component, Component> pair in pairs)
                CopyComponent(pair.Key, pair.Value, map);
            foreach (KeyValuePair<Component, Component> pair in pairs)
                pair.Value.OnCreated();

            Engine.RefreshTree(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = new GameObject(src.name);
            dst.activeSelfField = src.activeSelfField;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.hideFlags = src.hideFlags;
            map[src] = dst;
            map[src.transform] = dst.transform;
            if (!ReferenceEquals(parent, null))
                dst.transform.SetParentRaw(parent.transform);
            Transform st = src.transform;
            dst.transform.SetLocalRaw(st.localPosition, st.localRotation, st.localScale);

            foreach (Component c in src.components.ToArray())
            {
                if (c is Transform || c.destroyed)
                    continue;
                Component copy = Engine.CreateComponent(c.GetType());
                dst.Attach(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st.children.ToArray())
                if (!child.destroyed)
                    CloneTree(child.go, dst, map, pairs);
            return dst;
        }

        private static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour)
                ((Behaviour)dst).enabledField = ((Behaviour)src).enabledField;
            dst.hideFlags = src.hideFlags;
            CopyFields(src, dst, map, 0);
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                bool all = IsStandIn(f.DeclaringType);
                object value = CopyValue(f.GetValue(src), f.FieldType, map, all, depth);
                if (!ReferenceEquals(value, s_Skip))
                    f.SetValue(dst, value);
            }
        }

        // the fields Instantiate copies, from the most derived class down to (not including) the engine's base classes
        private static FieldInfo[] FieldsOf(Type type)
        {
            FieldInfo[] result;
            if (s_Fields.TryGetValue(type, out result))
                return result;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object))
                    break;
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (f.IsLiteral || f.IsStatic || (f.Attributes & FieldAttributes.NotSerialized) != 0)
                        continue;
                    if (!IsStandIn(t))
                    {
                        if (f.IsInitOnly)
                            continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                            continue;
                        if (!IsSerializable(f.FieldType))
                            continue;
                    }
                    list.Add(f);
                }
            }
            result = list.ToArray();
            s_Fields[type] = result;
            return result;
        }

        // classes of this assembly carry no serialization marks: all their fields count
        private static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly; }

        private static bool IsFramework(Type t)
        {
            string asm = t.Assembly.GetName().Name;
            return asm == "mscorlib" || asm == "netstandard" || asm.StartsWith("System", StringComparison.Ordinal);
        }

        private static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsGenericType && !IsFramework(t) && !typeof(Object).IsAssignableFrom(t)
                && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // what Unity's serializer keeps
        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
                return true;
            if (typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsValueType)
                return IsStandIn(t) || t.IsDefined(typeof(SerializableAttribute), false);
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (IsList(t))
                return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableClass(t);
        }

        private static bool IsSerializableElement(Type t)
        {
            return !t.IsArray && !IsList(t) && IsSerializable(t);
        }

        // the copy of one value; s_Skip leaves the clone's own (initial) value
        private static object CopyValue(object value, Type declared, Dictionary<object, object> map, bool all, int depth)
        {
            if (value == null)
            {
                if (all)
                    return null;
                // Unity's serializer never keeps a null array or list
                if (declared.IsArray)
                    return Array.CreateInstance(declared.GetElementType(), 0);
                if (IsList(declared))
                    return Activator.CreateInstance(declared);
                return null;
            }
            Object obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            if (t.IsValueType || value is string)
                return value;
            if (depth >= MaxDepth)
                return all ? value : null;
            if (t.IsArray)
            {
                Array source = (Array)value;
                if (source.Rank != 1)
                    return all ? value : s_Skip;
                Type element = t.GetElementType();
                Array copy = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++)
                    copy.SetValue(CopyElement(source.GetValue(i), element, map, all, depth + 1), i);
                return copy;
            }
            if (IsList(t))
            {
                IList source = (IList)value;
                Type element = t.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(t, source.Count);
                foreach (object item in source)
                    copy.Add(CopyElement(item, element, map, all, depth + 1));
                return copy;
            }
            Delegate del = value as Delegate;
            if (del != null)
                return RemapDelegate(del, map);
            if (IsSerializableClass(t))
                return CloneSerializable(value, map, depth + 1);
            // other reference types (dictionaries, sets, caches): the clone keeps its own
            return s_Skip;
        }

        private static object CopyElement(object item, Type element, Dictionary<object, object> map, bool all, int depth)
        {
            if (item == null)
                return null;
            object copy = CopyValue(item, element, map, all, depth);
            return ReferenceEquals(copy, s_Skip) ? item : copy;
        }

        private static object CloneSerializable(object value, Dictionary<object, object> map, int depth)
        {
            Type t = value.GetType();
            object copy;
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            copy = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, copy, map, depth);
            return copy;
        }

        private static Delegate RemapDelegate(Delegate del, Dictionary<object, object> map)
        {
            Delegate[] list = del.GetInvocationList();
            Delegate result = null;
            foreach (Delegate d in list)
            {
                Delegate part = d;
                object target;
                if (d.Target != null && map.TryGetValue(d.Target, out target))
                    part = Delegate.CreateDelegate(d.GetType(), target, d.Method, false) ?? d;
                result = Delegate.Combine(result, part);
            }
            return result;
        }
    }
}
