// Stand-in for the glue between Unity's legacy networking and its engine (UnityEngine): what Network asks of the core.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Everything Network needs from the core (Engine, Registry, GameObject), in one place.</summary>
    internal static class EngineHooks
    {
        /// <summary>A level load is waiting for the end of the frame: incoming messages wait until it is done.</summary>
        internal static bool LevelLoadPending { get { return Engine.isLoadingLevel; } }

        /// <summary>Non-null while a scene is being built (Engine.LoadScene / Application.LoadLevel); it differs from
        /// one scene build to the next, so that scene view numbering starts over for each scene.</summary>
        internal static object SceneBuildMarker
        {
            get
            {
                if (!Engine.isLoadingLevel)
                    return null;
                return (Time.frameCount, Engine.loadedLevelName);
            }
        }

        internal static bool IsPrefab(GameObject go)
        {
            return !ReferenceEquals(go, null) && Registry.IsPrefab(go);
        }

        /// <summary>The scripts of active objects (prefabs excluded), in creation order.</summary>
        internal static List<MonoBehaviour> ActiveScripts()
        {
            return Registry.AllComponents<MonoBehaviour>();
        }

        /// <summary>SendMessage without requiring a receiver; a message without argument calls only
        /// parameterless methods.</summary>
        internal static void Send(GameObject go, string message, object argument, bool hasArgument)
        {
            if (hasArgument)
                go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            else
                go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>The prefab of that name under Engine.PrefabRoot (breadth first), for an instantiation that
        /// arrived from another process.</summary>
        internal static GameObject FindPrefab(string name)
        {
            GameObject root = Engine.prefabRootField;
            if (ReferenceEquals(root, null) || root.destroyed)
                return null;
            var queue = new Queue<Transform>();
            queue.Enqueue(root.transform);
            while (queue.Count > 0)
            {
                Transform t = queue.Dequeue();
                foreach (Transform child in t)
                {
                    if (child.gameObject.name == name)
                        return child.gameObject;
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
