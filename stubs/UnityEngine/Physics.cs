// Stand-in for Unity's physics (UnityEngine: Physics, Collider, BoxCollider, SphereCollider, Rigidbody, RaycastHit): plain geometry, no solver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Collider = collider;
        }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

        // Like Unity: the rigidbody's transform when the collider belongs to one, else the collider's.
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null)
                    return body.transform;
                if (m_Collider != null)
                    return m_Collider.transform;
                return null;
            }
        }
    }

    // The world-space shape of a collider at one moment: a sphere, or a box given by its centre and three half-axis vectors.
    internal struct WorldShape
    {
        public Collider collider;
        public bool isSphere;
        public Vector3 center;
        public float radius;
        public Vector3 ax;
        public Vector3 ay;
        public Vector3 az;
        public Bounds bounds;
    }

    public class Collider : Component
    {
        private static int nextId;
        internal static readonly List<Collider> all = new List<Collider>();

        // Not copied by Instantiate: every collider has its own.
        [NonSerialized] internal readonly int id = ++nextId;

        private bool m_Enabled = true;
        private bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                Transform t = transform;
                while (t != null)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                        return body;
                    t = t.parent;
                }
                return null;
            }
        }

        // World-space axis-aligned box around the collider.
        public Bounds bounds
        {
            get
            {
                WorldShape shape;
                if (TryGetShape(out shape))
                    return shape.bounds;
                return new Bounds(transform.position, Vector3.zero);
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            WorldShape shape;
            if (!TryGetShape(out shape))
                return false;
            float t;
            Vector3 n;
            if (!PhysicsMath.RayShape(ray.origin, ray.direction, ref shape, out t, out n) || t > distance)
                return false;
            hitInfo = new RaycastHit(ray.GetPoint(t), n, t, this);
            return true;
        }

        // True when the collider takes part in physics now: enabled, alive, on an active object.
        internal bool IsLive
        {
            get { return m_Enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal virtual bool TryGetShape(out WorldShape shape)
        {
            shape = new WorldShape();
            return false;
        }

        internal override void OnCreated()
        {
            base.OnCreated();
            if (!all.Contains(this))
                all.Add(this);
        }

        internal override void OnRemoved()
        {
            all.Remove(this);
            base.OnRemoved();
        }

        // Length of a local vector of this transform once it is carried into world space (scale included).
        internal Vector3 WorldVector(Vector3 localCenter, Vector3 localOffset)
        {
            Transform t = transform;
            return t.TransformPoint(localCenter + localOffset) - t.TransformPoint(localCenter);
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_Center = Vector3.zero;
        private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool TryGetShape(out WorldShape shape)
        {
            shape = new WorldShape();
            shape.collider = this;
            shape.isSphere = false;
            shape.center = transform.TransformPoint(m_Center);
            Vector3 half = m_Size * 0.5f;
            shape.ax = WorldVector(m_Center, new Vector3(half.x, 0f, 0f));
            shape.ay = WorldVector(m_Center, new Vector3(0f, half.y, 0f));
            shape.az = WorldVector(m_Center, new Vector3(0f, 0f, half.z));
            Vector3 e = new Vector3(
                Math.Abs(shape.ax.x) + Math.Abs(shape.ay.x) + Math.Abs(shape.az.x),
                Math.Abs(shape.ax.y) + Math.Abs(shape.ay.y) + Math.Abs(shape.az.y),
                Math.Abs(shape.ax.z) + Math.Abs(shape.ay.z) + Math.Abs(shape.az.z));
            shape.bounds = new Bounds(shape.center, e * 2f);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        private Vector3 m_Center = Vector3.zero;
        private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override bool TryGetShape(out WorldShape shape)
        {
            shape = new WorldShape();
            shape.collider = this;
            shape.isSphere = true;
            shape.center = transform.TransformPoint(m_Center);
            // Like Unity: the radius grows with the largest scale axis.
            float sx = WorldVector(m_Center, Vector3.right).magnitude;
            float sy = WorldVector(m_Center, Vector3.up).magnitude;
            float sz = WorldVector(m_Center, Vector3.forward).magnitude;
            shape.radius = Math.Abs(m_Radius) * Math.Max(sx, Math.Max(sy, sz));
            shape.bounds = new Bounds(shape.center, Vector3.one * (shape.radius * 2f));
            return true;
        }
    }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();

        private float m_Mass = 1f;
        private float m_Drag;
        private float m_AngularDrag = 0.05f;
        private bool m_UseGravity = true;
        private bool m_IsKinematic;
        private bool m_FreezeRotation;
        // Motion state: a clone starts at rest.
        [NonSerialized] private Vector3 m_Velocity;
        [NonSerialized] private Vector3 m_AngularVelocity;
        [NonSerialized] private Vector3 m_Force;
        [NonSerialized] private Vector3 m_Torque;
        [NonSerialized] private bool m_HasMovePosition;
        [NonSerialized] private Vector3 m_MovePosition;
        [NonSerialized] private bool m_HasMoveRotation;
        [NonSerialized] private Quaternion m_MoveRotation;
        /// <summary>
        /// A body falls asleep here only through Sleep(), and stays asleep until a velocity setter,
        /// WakeUp or an Add* call wakes it. Unity also puts a slow body to sleep on its own once
        /// its energy stays below its sleep threshold.
        /// </summary>
        [NonSerialized] private bool m_Sleeping;

        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool freezeRotation { get { return m_FreezeRotation; } set { m_FreezeRotation = value; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; m_Sleeping = false; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; m_Sleeping = false; } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_IsKinematic)
                return;
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Force += force * m_Mass; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                case ForceMode.VelocityChange: m_Velocity += force; break;
            }
        }

        public void AddRelativeForce(Vector3 force) { AddForce(transform.rotation * force, ForceMode.Force); }
        public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.rotation * force, mode); }

        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }

        // Treats the body as a unit sphere: inertia = mass.
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (m_IsKinematic)
                return;
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: m_Torque += torque; break;
                case ForceMode.Acceleration: m_Torque += torque * m_Mass; break;
                case ForceMode.Impulse: m_AngularVelocity += torque / m_Mass; break;
                case ForceMode.VelocityChange: m_AngularVelocity += torque; break;
            }
        }

        public void AddRelativeTorque(Vector3 torque) { AddTorque(transform.rotation * torque, ForceMode.Force); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform.rotation * torque, mode); }

        // A push away from the explosion's centre, fading linearly to nothing at explosionRadius (0: no fading);
        // upwardsModifier moves the centre down by that much. Taken at the body's position, not at its surface.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            // Only a straight push results here, with no turning. In Unity the push acts on the
            // collider's surface point nearest the explosion, so an off-centre push also spins the
            // body.
            Vector3 centre = explosionPosition - new Vector3(0f, upwardsModifier, 0f);
            Vector3 away = transform.position - centre;
            float distance = away.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
                return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 dir = distance > 1e-6f ? away / distance : Vector3.up;
            AddForce(dir * (explosionForce * falloff), mode);
        }

        // Applied at the next physics step.
        public void MovePosition(Vector3 position)
        {
            m_HasMovePosition = true;
            m_MovePosition = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            m_HasMoveRotation = true;
            m_MoveRotation = rot;
        }

        public void Sleep() { m_Sleeping = true; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
        public void WakeUp() { m_Sleeping = false; }
        public bool IsSleeping() { return m_Sleeping; }

        internal override void OnCreated()
        {
            base.OnCreated();
            if (!all.Contains(this))
                all.Add(this);
        }

        internal override void OnRemoved()
        {
            all.Remove(this);
            base.OnRemoved();
        }

        internal void Integrate(float dt)
        {
            Transform t = transform;
            if (m_HasMovePosition)
            {
                t.position = m_MovePosition;
                m_HasMovePosition = false;
            }
            if (m_HasMoveRotation)
            {
                t.rotation = m_MoveRotation;
                m_HasMoveRotation = false;
            }
            if (m_IsKinematic || m_Sleeping)
            {
                m_Force = Vector3.zero;
                m_Torque = Vector3.zero;
                return;
            }
            Vector3 acceleration = m_Force / m_Mass;
            if (m_UseGravity)
                acceleration += Physics.gravity;
            m_Velocity += acceleration * dt;
            m_Velocity *= Math.Max(0f, 1f - m_Drag * dt);
            m_AngularVelocity += m_Torque / m_Mass * dt;
            m_AngularVelocity *= Math.Max(0f, 1f - m_AngularDrag * dt);
            m_Force = Vector3.zero;
            m_Torque = Vector3.zero;
            if (m_Velocity.sqrMagnitude > 0f)
                t.position = t.position + m_Velocity * dt;
            if (!m_FreezeRotation && m_AngularVelocity.sqrMagnitude > 0f)
            {
                float degrees = m_AngularVelocity.magnitude * dt * Mathf.Rad2Deg;
                t.rotation = Quaternion.AngleAxis(degrees, m_AngularVelocity) * t.rotation;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        // Trigger pairs that overlapped at the last physics step, by pair key.
        private static readonly Dictionary<long, KeyValuePair<Collider, Collider>> triggerPairs = new Dictionary<long, KeyValuePair<Collider, Collider>>();

        // Mouse state of InternalMouseStep.
        private static GameObject mouseLastHit;
        private static GameObject mouseDownHit;

        public static bool Raycast(Vector3 origin, Vector3 direction)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, Mathf.Infinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, distance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
        }

        public static bool Raycast(Ray ray)
        {
            RaycastHit hit;
            return Raycast(ray, out hit, Mathf.Infinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, float distance, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(ray, out hit, distance, layerMask);
        }

        // The nearest collider along the ray (triggers too, as in Unity 4); colliders around the ray's origin are not hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float best = distance;
            Vector3 dir = ray.direction;
            if (dir.sqrMagnitude == 0f)
                return false;
            foreach (Collider c in LiveColliders(layerMask))
            {
                WorldShape shape;
                if (!c.TryGetShape(out shape))
                    continue;
                float t;
                Vector3 n;
                if (!PhysicsMath.RayShape(ray.origin, dir, ref shape, out t, out n))
                    continue;
                if (found ? t < best : t <= best)
                {
                    best = t;
                    hitInfo = new RaycastHit(ray.GetPoint(t), n, t, c);
                    found = true;
                }
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(new Ray(origin, direction), distance, layerMask);
        }

        // Every collider along the ray, nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = ray.direction;
            if (dir.sqrMagnitude == 0f)
                return hits.ToArray();
            foreach (Collider c in LiveColliders(layerMask))
            {
                WorldShape shape;
                if (!c.TryGetShape(out shape))
                    continue;
                float t;
                Vector3 n;
                if (PhysicsMath.RayShape(ray.origin, dir, ref shape, out t, out n) && t <= distance)
                    hits.Add(new RaycastHit(ray.GetPoint(t), n, t, c));
            }
            // Unity returns RaycastHit results in no set order. This stub sorts them by distance,
            // so code that relies on nearest-first here still needs its own sort under Unity.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Like Unity 4: every collider whose bounding box touches the sphere (triggers too).
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            List<Collider> result = new List<Collider>();
            float r2 = radius * radius;
            foreach (Collider c in LiveColliders(layerMask))
            {
                WorldShape shape;
                if (!c.TryGetShape(out shape))
                    continue;
                if (shape.bounds.SqrDistance(position) <= r2)
                    result.Add(c);
            }
            return result.ToArray();
        }

        // True when any collider's shape touches the sphere.
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider c in LiveColliders(layerMask))
            {
                WorldShape shape;
                if (!c.TryGetShape(out shape))
                    continue;
                if (PhysicsMath.SphereShape(position, radius, ref shape))
                    return true;
            }
            return false;
        }

        // Live colliders (enabled, on active objects) whose layer is in the mask; a snapshot, safe to change while iterating.
        private static List<Collider> LiveColliders(int layerMask)
        {
            List<Collider> result = new List<Collider>(Collider.all.Count);
            for (int i = 0; i < Collider.all.Count; i++)
            {
                Collider c = Collider.all[i];
                if (!c.IsLive)
                    continue;
                if (((1 << c.gameObject.layer) & layerMask) == 0)
                    continue;
                result.Add(c);
            }
            return result;
        }

        // One physics step (Time.fixedDeltaTime): moves the rigidbodies, then sends OnTriggerEnter/OnTriggerExit.
        internal static void InternalFixedStep()
        {
            float dt = Time.fixedDeltaTime;
            Rigidbody[] bodies = Rigidbody.all.ToArray();
            foreach (Rigidbody body in bodies)
            {
                if (body.destroyed || body.gameObject == null || !body.gameObject.activeInHierarchy)
                    continue;
                body.Integrate(dt);
            }
            StepTriggers();
        }

        private struct TriggerCandidate
        {
            public WorldShape shape;
            public Rigidbody body;
            public bool trigger;
        }

        /// <summary>
        /// This step only ever sends OnTriggerEnter and OnTriggerExit. Unity also sends
        /// OnTriggerStay to every overlapping trigger pair each physics step, and OnCollision
        /// messages for solid contacts, which are never sent here.
        /// </summary>
        private static void StepTriggers()
        {
            // Shapes of the live colliders, sorted by the low x of their bounds for a sweep.
            List<TriggerCandidate> cands = new List<TriggerCandidate>();
            bool anyTrigger = false;
            foreach (Collider c in LiveColliders(AllLayers))
            {
                TriggerCandidate cand = new TriggerCandidate();
                if (!c.TryGetShape(out cand.shape))
                    continue;
                cand.body = c.attachedRigidbody;
                cand.trigger = c.isTrigger;
                anyTrigger |= cand.trigger;
                cands.Add(cand);
            }

            Dictionary<long, KeyValuePair<Collider, Collider>> now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
            if (anyTrigger)
            {
                cands.Sort((a, b) => a.shape.bounds.min.x.CompareTo(b.shape.bounds.min.x));
                for (int i = 0; i < cands.Count; i++)
                {
                    TriggerCandidate a = cands[i];
                    float maxX = a.shape.bounds.max.x;
                    for (int j = i + 1; j < cands.Count; j++)
                    {
                        TriggerCandidate b = cands[j];
                        if (b.shape.bounds.min.x > maxX)
                            break;
                        if (!a.trigger && !b.trigger)
                            continue;
                        if (a.body == null && b.body == null)
                            continue;
                        if (a.body != null && (object)a.body == (object)b.body)
                            continue;
                        if (!a.shape.bounds.Intersects(b.shape.bounds))
                            continue;
                        if (!PhysicsMath.ShapesOverlap(ref a.shape, ref b.shape))
                            continue;
                        Collider ca = a.shape.collider, cb = b.shape.collider;
                        if (ca.id > cb.id)
                        {
                            Collider tmp = ca;
                            ca = cb;
                            cb = tmp;
                        }
                        now[((long)ca.id << 32) | (uint)cb.id] = new KeyValuePair<Collider, Collider>(ca, cb);
                    }
                }
            }

            List<KeyValuePair<Collider, Collider>> exits = new List<KeyValuePair<Collider, Collider>>();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> old in triggerPairs)
            {
                if (now.ContainsKey(old.Key))
                    continue;
                // Like Unity: no exit message when a side was destroyed, disabled or deactivated, or the pair stopped
                // being a trigger pair (isTrigger switched off); only when they moved apart.
                Collider ca = old.Value.Key, cb = old.Value.Value;
                if (ca.IsLive && cb.IsLive && (ca.isTrigger || cb.isTrigger))
                    exits.Add(old.Value);
            }
            List<KeyValuePair<Collider, Collider>> enters = new List<KeyValuePair<Collider, Collider>>();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in now)
            {
                if (!triggerPairs.ContainsKey(pair.Key))
                    enters.Add(pair.Value);
            }
            triggerPairs.Clear();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in now)
                triggerPairs.Add(pair.Key, pair.Value);

            foreach (KeyValuePair<Collider, Collider> pair in exits)
                SendTrigger("OnTriggerExit", pair.Key, pair.Value);
            foreach (KeyValuePair<Collider, Collider> pair in enters)
                SendTrigger("OnTriggerEnter", pair.Key, pair.Value);
        }

        private static void SendTrigger(string message, Collider a, Collider b)
        {
            SendTriggerTo(message, a, b);
            SendTriggerTo(message, b, a);
        }

        // To the collider's object and, when another, to its rigidbody's object.
        private static void SendTriggerTo(string message, Collider self, Collider other)
        {
            if (self.destroyed || other.destroyed)
                return;
            GameObject go = self.gameObject;
            Rigidbody body = self.attachedRigidbody;
            if (go != null && go.activeInHierarchy)
                go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            if (body != null && !body.destroyed && !self.destroyed && !other.destroyed)
            {
                GameObject bodyGo = body.gameObject;
                if ((object)bodyGo != (object)go && bodyGo != null && bodyGo.activeInHierarchy)
                    bodyGo.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            }
        }

        // The OnMouse* messages for the object under Input.mousePosition (seen through Camera.main), as Unity sends them each frame.
        internal static void InternalMouseStep()
        {
            GameObject hit = null;
            Camera cam = Camera.main;
            if (cam != null)
            {
                Vector3 mouse = Input.mousePosition;
                if (mouse.x >= 0f && mouse.y >= 0f && mouse.x <= cam.pixelWidth && mouse.y <= cam.pixelHeight)
                {
                    Ray ray = cam.ScreenPointToRay(mouse);
                    RaycastHit info;
                    if (Raycast(ray, out info, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & DefaultRaycastLayers))
                    {
                        Rigidbody body = info.rigidbody;
                        hit = body != null ? body.gameObject : info.collider.gameObject;
                    }
                }
            }
            if (mouseLastHit != null && mouseLastHit.destroyed)
                mouseLastHit = null;
            if (mouseDownHit != null && mouseDownHit.destroyed)
                mouseDownHit = null;

            bool down = Input.GetMouseButtonDown(0);
            bool held = Input.GetMouseButton(0);
            if (down)
            {
                if (hit != null)
                {
                    mouseDownHit = hit;
                    SendMouse(hit, "OnMouseDown");
                }
            }
            else if (!held)
            {
                if (mouseDownHit != null)
                {
                    GameObject downHit = mouseDownHit;
                    mouseDownHit = null;
                    if ((object)downHit == (object)hit)
                        SendMouse(downHit, "OnMouseUpAsButton");
                    SendMouse(downHit, "OnMouseUp");
                }
            }
            else if (mouseDownHit != null)
            {
                SendMouse(mouseDownHit, "OnMouseDrag");
            }

            if ((object)hit == (object)mouseLastHit)
            {
                if (hit != null)
                    SendMouse(hit, "OnMouseOver");
            }
            else
            {
                if (mouseLastHit != null)
                    SendMouse(mouseLastHit, "OnMouseExit");
                if (hit != null)
                {
                    SendMouse(hit, "OnMouseEnter");
                    SendMouse(hit, "OnMouseOver");
                }
            }
            mouseLastHit = hit;
        }

        private static void SendMouse(GameObject go, string message)
        {
            if (go == null || !go.activeInHierarchy)
                return;
            go.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
        }

        // Forgets trigger pairs and mouse state (for a scene change or a test).
        internal static void InternalReset()
        {
            triggerPairs.Clear();
            mouseLastHit = null;
            mouseDownHit = null;
        }
    }

    // Geometry helpers for the physics stand-in.
    internal static class PhysicsMath
    {
        // Ray against the box [min, max]: the entry and exit distances of the infinite line; false if it misses.
        public static bool RaySlab(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float tMin, out float tMax)
        {
            tMin = float.NegativeInfinity;
            tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = dir[i];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < min[i] || o > max[i])
                        return false;
                    continue;
                }
                float t1 = (min[i] - o) / d;
                float t2 = (max[i] - o) / d;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > tMin)
                    tMin = t1;
                if (t2 < tMax)
                    tMax = t2;
                if (tMin > tMax)
                    return false;
            }
            return true;
        }

        // Distance along a normalised ray to the shape's surface and the surface normal there.
        // A ray that starts inside the shape does not hit it (as in Unity).
        public static bool RayShape(Vector3 origin, Vector3 dir, ref WorldShape shape, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (shape.isSphere)
            {
                Vector3 m = origin - shape.center;
                float c = Vector3.Dot(m, m) - shape.radius * shape.radius;
                if (c <= 0f)
                    return false;
                float b = Vector3.Dot(m, dir);
                if (b > 0f)
                    return false;
                float disc = b * b - c;
                if (disc < 0f)
                    return false;
                distance = -b - (float)Math.Sqrt(disc);
                if (distance < 0f)
                    distance = 0f;
                normal = (origin + dir * distance - shape.center).normalized;
                return true;
            }

            Vector3 ax, ay, az;
            SafeAxes(ref shape, out ax, out ay, out az);
            Vector3 r0, r1, r2;
            if (!Invert(ax, ay, az, out r0, out r1, out r2))
                return false;
            Vector3 rel = origin - shape.center;
            Vector3 lo = new Vector3(Vector3.Dot(r0, rel), Vector3.Dot(r1, rel), Vector3.Dot(r2, rel));
            Vector3 ld = new Vector3(Vector3.Dot(r0, dir), Vector3.Dot(r1, dir), Vector3.Dot(r2, dir));
            if (Math.Abs(lo.x) <= 1f && Math.Abs(lo.y) <= 1f && Math.Abs(lo.z) <= 1f)
                return false;
            float tMin, tMax;
            if (!RaySlab(lo, ld, -Vector3.one, Vector3.one, out tMin, out tMax) || tMin < 0f)
                return false;
            distance = tMin;
            Vector3 hit = lo + ld * tMin;
            int axis = 0;
            float best = Math.Abs(hit.x);
            if (Math.Abs(hit.y) > best)
            {
                axis = 1;
                best = Math.Abs(hit.y);
            }
            if (Math.Abs(hit.z) > best)
                axis = 2;
            Vector3 row = axis == 0 ? r0 : axis == 1 ? r1 : r2;
            normal = (row * Math.Sign(hit[axis])).normalized;
            return true;
        }

        // Does the sphere touch the shape?
        public static bool SphereShape(Vector3 center, float radius, ref WorldShape shape)
        {
            if (shape.isSphere)
            {
                float r = radius + shape.radius;
                return (center - shape.center).sqrMagnitude <= r * r;
            }
            Vector3 closest = ClosestPointOnBox(center, ref shape);
            return (closest - center).sqrMagnitude <= radius * radius;
        }

        public static bool ShapesOverlap(ref WorldShape a, ref WorldShape b)
        {
            if (a.isSphere)
                return SphereShape(a.center, a.radius, ref b);
            if (b.isSphere)
                return SphereShape(b.center, b.radius, ref a);
            return BoxBox(ref a, ref b);
        }

        // The point of the box nearest to p (box axes taken as perpendicular).
        public static Vector3 ClosestPointOnBox(Vector3 p, ref WorldShape box)
        {
            Vector3 d = p - box.center;
            Vector3 result = box.center;
            Vector3[] axes = { box.ax, box.ay, box.az };
            foreach (Vector3 a in axes)
            {
                float len = a.magnitude;
                if (len < 1e-12f)
                    continue;
                Vector3 u = a / len;
                float dist = Mathf.Clamp(Vector3.Dot(d, u), -len, len);
                result += u * dist;
            }
            return result;
        }

        // Separating-axis test of two boxes given by centre and half-axis vectors.
        public static bool BoxBox(ref WorldShape a, ref WorldShape b)
        {
            Vector3[] aa = { a.ax, a.ay, a.az };
            Vector3[] ba = { b.ax, b.ay, b.az };
            Vector3 t = b.center - a.center;
            List<Vector3> tests = new List<Vector3>(15);
            tests.Add(Vector3.Cross(a.ay, a.az));
            tests.Add(Vector3.Cross(a.az, a.ax));
            tests.Add(Vector3.Cross(a.ax, a.ay));
            tests.Add(Vector3.Cross(b.ay, b.az));
            tests.Add(Vector3.Cross(b.az, b.ax));
            tests.Add(Vector3.Cross(b.ax, b.ay));
            foreach (Vector3 u in aa)
                foreach (Vector3 v in ba)
                    tests.Add(Vector3.Cross(u, v));
            foreach (Vector3 axis in tests)
            {
                if (axis.sqrMagnitude < 1e-12f)
                    continue;
                float ra = Math.Abs(Vector3.Dot(aa[0], axis)) + Math.Abs(Vector3.Dot(aa[1], axis)) + Math.Abs(Vector3.Dot(aa[2], axis));
                float rb = Math.Abs(Vector3.Dot(ba[0], axis)) + Math.Abs(Vector3.Dot(ba[1], axis)) + Math.Abs(Vector3.Dot(ba[2], axis));
                if (Math.Abs(Vector3.Dot(t, axis)) > ra + rb)
                    return false;
            }
            return true;
        }

        // Box half-axes with flat (zero) axes replaced by a tiny one at right angles, so the box can be inverted.
        private static void SafeAxes(ref WorldShape shape, out Vector3 ax, out Vector3 ay, out Vector3 az)
        {
            const float tiny = 1e-6f;
            ax = shape.ax;
            ay = shape.ay;
            az = shape.az;
            bool fx = ax.sqrMagnitude < 1e-14f, fy = ay.sqrMagnitude < 1e-14f, fz = az.sqrMagnitude < 1e-14f;
            if (fx && fy && fz)
            {
                ax = new Vector3(tiny, 0f, 0f);
                ay = new Vector3(0f, tiny, 0f);
                az = new Vector3(0f, 0f, tiny);
                return;
            }
            if (fx && fy)
            {
                Perpendiculars(az, out ax, out ay);
                ax *= tiny;
                ay *= tiny;
            }
            else if (fx && fz)
            {
                Perpendiculars(ay, out az, out ax);
                ax *= tiny;
                az *= tiny;
            }
            else if (fy && fz)
            {
                Perpendiculars(ax, out ay, out az);
                ay *= tiny;
                az *= tiny;
            }
            else if (fx)
                ax = Vector3.Cross(ay, az).normalized * tiny;
            else if (fy)
                ay = Vector3.Cross(az, ax).normalized * tiny;
            else if (fz)
                az = Vector3.Cross(ax, ay).normalized * tiny;
        }

        private static void Perpendiculars(Vector3 v, out Vector3 p, out Vector3 q)
        {
            Vector3 n = v.normalized;
            Vector3 other = Math.Abs(n.x) < 0.9f ? Vector3.right : Vector3.up;
            p = Vector3.Cross(n, other).normalized;
            q = Vector3.Cross(n, p).normalized;
        }

        // Rows of the inverse of the matrix with columns a, b, c.
        private static bool Invert(Vector3 a, Vector3 b, Vector3 c, out Vector3 r0, out Vector3 r1, out Vector3 r2)
        {
            Vector3 bc = Vector3.Cross(b, c);
            float det = Vector3.Dot(a, bc);
            if (Math.Abs(det) < 1e-30f)
            {
                r0 = r1 = r2 = Vector3.zero;
                return false;
            }
            r0 = bc / det;
            r1 = Vector3.Cross(c, a) / det;
            r2 = Vector3.Cross(a, b) / det;
            return true;
        }
    }
}
