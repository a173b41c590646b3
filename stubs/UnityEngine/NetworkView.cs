// Stand-in for Unity's NetworkView (UnityEngine legacy networking): view IDs, groups, and RPC calls dispatched by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class NetworkView : Behaviour
    {
        [NonSerialized]     // a clone gets its own ID (Network.Instantiate) or none
        private NetworkViewID m_viewID;

        [SerializeField]
        private int m_group;

        [SerializeField]
        private Component m_observed;

        [SerializeField]
        private NetworkStateSynchronization m_stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;

        /// <summary>Scene views get their ID in creation order; Network.Instantiate gives allocated IDs.</summary>
        public NetworkViewID viewID
        {
            get
            {
                Network.AssignPendingSceneIDs();
                return Network.IsRegistered(this, m_viewID) ? m_viewID : NetworkViewID.unassigned;
            }
            set { Network.SetViewID(this, value); }
        }

        /// <summary>The raw field, for Network's bookkeeping (no lazy scene ID assignment).</summary>
        internal NetworkViewID rawViewID
        {
            get { return m_viewID; }
            set { m_viewID = value; }
        }

        public int group
        {
            get { return m_group; }
            set { m_group = value; }
        }

        /// <summary>A Transform here goes from the view's owner to the other peers (position, rotation, scale), unless
        /// stateSynchronization is Off; none (the default here) sends nothing.</summary>
        public Component observed
        {
            get { return m_observed; }
            set { m_observed = value; }
        }

        public NetworkStateSynchronization stateSynchronization
        {
            get { return m_stateSynchronization; }
            set { m_stateSynchronization = value; }
        }

        public bool isMine { get { return viewID.isMine; } }

        public NetworkPlayer owner { get { return viewID.owner; } }

        /// <summary>Calls the [RPC] method <paramref name="name"/> on the scripts of this GameObject as the mode says.</summary>
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            Network.SendRPC(this, name, mode, null, args ?? new object[0]);
        }

        /// <summary>Calls the [RPC] method <paramref name="name"/> on this view at one player only.</summary>
        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            Network.SendRPC(this, name, RPCMode.Server, target, args ?? new object[0]);
        }

        public static NetworkView Find(NetworkViewID viewID)
        {
            NetworkView view = Network.FindView(viewID);
            if (view == null)
                Debug.LogError("View ID " + viewID + " not found during lookup. Strange behaviour may occur");
            return view;
        }

        internal override void OnCreated()
        {
            base.OnCreated();
            Network.OnViewCreated(this);
        }

        internal override void OnRemoved()
        {
            Network.OnViewRemoved(this);
            base.OnRemoved();
        }
    }

    /// <summary>Finds and calls [RPC] methods by name and argument types.</summary>
    internal static class RpcInvoker
    {
        private const BindingFlags Flags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string), MethodInfo[]> s_cache = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>Calls the RPC on every MonoBehaviour of the view's GameObject that has it; false if none has.
        /// An exception in the RPC method is logged and the caller goes on, as in Unity.</summary>
        internal static bool Invoke(NetworkView view, string name, object[] args, NetworkMessageInfo info)
        {
            GameObject go = view.gameObject;
            if (go == null)
                return false;
            bool found = false;
            foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
            {
                if (script == null)
                    continue;
                MethodInfo method;
                object[] callArgs;
                if (!Select(script.GetType(), name, args, info, out method, out callArgs))
                    continue;
                found = true;
                try
                {
                    method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, callArgs, null);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (!found)
                Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'"
                    + go.name + "'");
            return found;
        }

        /// <summary>The [RPC] methods of that name, most-derived first (an override hides its base method).</summary>
        internal static MethodInfo[] Candidates(Type type, string name)
        {
            var key = (type, name);
            MethodInfo[] result;
            lock (s_cache)
            {
                if (s_cache.TryGetValue(key, out result))
                    return result;
            }
            var list = new List<MethodInfo>();
            var signatures = new HashSet<string>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || !HasRpcAttribute(m))
                        continue;
                    string signature = string.Join(",", Array.ConvertAll(m.GetParameters(), p => p.ParameterType.FullName));
                    if (signatures.Add(signature))
                        list.Add(m);
                }
            }
            result = list.ToArray();
            lock (s_cache)
                s_cache[key] = result;
            return result;
        }

        private static bool HasRpcAttribute(MethodInfo m)
        {
            foreach (object a in m.GetCustomAttributes(true))
            {
                string n = a.GetType().Name;
                if (n == "RPC" || n == "RPCAttribute")
                    return true;
            }
            return false;
        }

        /// <summary>Picks the overload the arguments fit best: exact or assignable types first, widening numeric conversions last.</summary>
        internal static bool Select(Type type, string name, object[] args, NetworkMessageInfo info,
            out MethodInfo method, out object[] callArgs)
        {
            method = null;
            callArgs = null;
            int bestScore = -1;
            foreach (MethodInfo m in Candidates(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                bool wantsInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo);
                int count = wantsInfo ? ps.Length - 1 : ps.Length;
                if (count != args.Length)
                    continue;
                int score = 2;
                for (int i = 0; i < count && score >= 0; i++)
                    score = Math.Min(score, Fit(ps[i].ParameterType, args[i]));
                if (score <= bestScore)
                    continue;
                bestScore = score;
                method = m;
                callArgs = new object[ps.Length];
                for (int i = 0; i < count; i++)
                    callArgs[i] = score == 2 ? args[i] : Convert(ps[i].ParameterType, args[i]);
                if (wantsInfo)
                    callArgs[count] = info;
            }
            return method != null;
        }

        // 2: the argument is of the parameter's type; 1: a widening numeric conversion fits; -1: no fit.
        private static int Fit(Type parameter, object arg)
        {
            if (arg == null)
                return parameter.IsValueType ? -1 : 2;
            if (parameter.IsInstanceOfType(arg))
                return 2;
            if (Widens(arg.GetType(), parameter))
                return 1;
            return -1;
        }

        private static object Convert(Type parameter, object arg)
        {
            if (arg == null || parameter.IsInstanceOfType(arg))
                return arg;
            return System.Convert.ChangeType(arg, parameter, System.Globalization.CultureInfo.InvariantCulture);
        }

        // lossless numeric widenings only (an int argument fits a float parameter, not the other way)
        private static bool Widens(Type from, Type to)
        {
            bool integral = from == typeof(int) || from == typeof(short) || from == typeof(byte) || from == typeof(char);
            if (integral)
                return to == typeof(long) || to == typeof(float) || to == typeof(double);
            return from == typeof(float) && to == typeof(double);
        }
    }
}
