// Stand-in for Unity's rendering types (UnityEngine: Renderer, MeshRenderer, LineRenderer, ParticleSystem, Material, Shader, Texture, Texture2D): state only, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        internal Shader(string shaderName)
        {
            name = shaderName;
        }

        // Every name is found: the stand-in has no shader files to miss.
        public static Shader Find(string name)
        {
            if (name == null)
                return null;
            Shader shader;
            if (!byName.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                byName[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private Shader m_Shader;
        // Property tables are replaced, never changed in place, so that a copy made by Instantiate stays separate.
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        private int m_RenderQueue = -1;

        // The renderer that made this material as its own copy (Renderer.material).
        internal Renderer instanceOwner;

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = string.Empty;
            SetColor("_Color", Color.white);
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            colors = source.colors;
            floats = source.floats;
            textures = source.textures;
            textureOffsets = source.textureOffsets;
            textureScales = source.textureScales;
            m_RenderQueue = source.m_RenderQueue;
        }

        // From shader source text: the shader is named by its first quoted string.
        public Material(string contents)
        {
            string shaderName = "Custom";
            if (contents != null)
            {
                int a = contents.IndexOf('"');
                int b = a >= 0 ? contents.IndexOf('"', a + 1) : -1;
                if (b > a + 1)
                    shaderName = contents.Substring(a + 1, b - a - 1);
            }
            m_Shader = new Shader(shaderName);
            name = string.Empty;
            SetColor("_Color", Color.white);
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }
        /// <summary>
        /// Always one, unlike Unity, which gives the number of passes in the shader.
        /// </summary>
        public int passCount { get { return 1; } }

        public void SetColor(string propertyName, Color value) { colors = With(colors, propertyName, value); }

        public Color GetColor(string propertyName)
        {
            Color c;
            return colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string propertyName, float value) { floats = With(floats, propertyName, value); }

        public float GetFloat(string propertyName)
        {
            float f;
            return floats.TryGetValue(propertyName, out f) ? f : 0f;
        }

        public void SetTexture(string propertyName, Texture value) { textures = With(textures, propertyName, value); }

        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return textures.TryGetValue(propertyName, out t) ? t : null;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset) { textureOffsets = With(textureOffsets, propertyName, offset); }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 v;
            return textureOffsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
        }

        public void SetTextureScale(string propertyName, Vector2 scale) { textureScales = With(textureScales, propertyName, scale); }

        public Vector2 GetTextureScale(string propertyName)
        {
            Vector2 v;
            return textureScales.TryGetValue(propertyName, out v) ? v : Vector2.one;
        }

        /// <summary>
        /// Only properties set on this material count, and texture offsets and scales do not; Unity
        /// asks the shader whether it declares the property.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || textures.ContainsKey(propertyName);
        }

        /// <summary>
        /// Draws nothing and always succeeds, while in Unity this makes the pass active for
        /// rendering.
        /// </summary>
        public bool SetPass(int pass) { return true; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            colors = mat.colors;
            floats = mat.floats;
            textures = mat.textures;
            textureOffsets = mat.textureOffsets;
            textureScales = mat.textureScales;
        }

        private static Dictionary<string, T> With<T>(Dictionary<string, T> table, string key, T value)
        {
            Dictionary<string, T> copy = new Dictionary<string, T>(table);
            copy[key] = value;
            return copy;
        }
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12
    }

    public class Texture2D : Texture
    {
        private TextureFormat m_Format;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        /// <summary>
        /// The mipmap argument is ignored; Unity uses it to decide whether the texture gets a
        /// mipmap chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            name = string.Empty;
        }

        public TextureFormat format { get { return m_Format; } }

        // Takes the size from a PNG or JPEG image; anything else fails and leaves an 8 x 8 texture, as in Unity.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (data != null && (ReadPngSize(data, out w, out h) || ReadJpegSize(data, out w, out h)))
            {
                // Only the size is taken: no pixels are kept and the format stays as constructed,
                // while Unity also loads the pixels and can change the format.
                m_Width = w;
                m_Height = h;
                return true;
            }
            m_Width = 8;
            m_Height = 8;
            return false;
        }

        /// <summary>
        /// Does nothing, since no pixel data is held; Unity sends changed pixels to the graphics
        /// card here.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        private static bool ReadPngSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (d.Length < 24)
                return false;
            for (int i = 0; i < sig.Length; i++)
                if (d[i] != sig[i])
                    return false;
            if (d[12] != 'I' || d[13] != 'H' || d[14] != 'D' || d[15] != 'R')
                return false;
            w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
            h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
            return w > 0 && h > 0;
        }

        private static bool ReadJpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
                return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF)
                    return false;
                byte marker = d[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                int len = (d[i + 2] << 8) | d[i + 3];
                bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (sof)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }
    }

    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[0];
        private bool m_CastShadows = true;
        private bool m_ReceiveShadows = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool castShadows { get { return m_CastShadows; } set { m_CastShadows = value; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }

        // Enabled on an active object: the stand-in counts that as seen.
        public bool isVisible { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

        // No meshes here: the bounds are a point at the object's position, grown to its collider if it has one.
        public Bounds bounds
        {
            get
            {
                Collider c = GetComponent<Collider>();
                if (c != null)
                    return c.bounds;
                return new Bounds(transform.position, Vector3.zero);
            }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // This renderer's own copy of its first material (made on first use, as Unity does).
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null)
                    return null;
                m_Materials[0] = OwnCopy(m_Materials[0]);
                return m_Materials[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    if (m_Materials[i] != null)
                        m_Materials[i] = OwnCopy(m_Materials[i]);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        private Material OwnCopy(Material m)
        {
            if ((object)m.instanceOwner == (object)this)
                return m;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.instanceOwner = this;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = { Vector3.zero, new Vector3(0, 0, 1) };   // Unity's new line: two points
        private bool m_UseWorldSpace = true;
        private float m_StartWidth = 1f;
        private float m_EndWidth = 1f;
        private Color m_StartColor = Color.white;
        private Color m_EndColor = Color.white;

        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }

        // What the line holds (for the host's show and for tests).
        internal int vertexCount { get { return m_Positions.Length; } }
        internal Vector3 GetVertex(int index) { return m_Positions[index]; }
        internal Vector3[] positions { get { return (Vector3[])m_Positions.Clone(); } }
        internal float startWidth { get { return m_StartWidth; } }
        internal float endWidth { get { return m_EndWidth; } }
        internal Color startColor { get { return m_StartColor; } }
        internal Color endColor { get { return m_EndColor; } }

        // Keeps the first positions; new ones are zero.
        public void SetVertexCount(int count)
        {
            if (count < 0)
                count = 0;
            Array.Resize(ref m_Positions, count);
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public void SetWidth(float start, float end)
        {
            m_StartWidth = start;
            m_EndWidth = end;
        }

        public void SetColors(Color start, Color end)
        {
            m_StartColor = start;
            m_EndColor = end;
        }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            private Vector3 m_Position;
            private Vector3 m_Velocity;
            private float m_Lifetime;
            private float m_StartLifetime;
            private float m_Size;
            private float m_Rotation;
            private float m_AngularVelocity;
            private Color32 m_Color;
            private float m_RandomValue;

            public Vector3 position { get { return m_Position; } set { m_Position = value; } }
            public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
            public float lifetime { get { return m_Lifetime; } set { m_Lifetime = value; } }
            public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
            public float size { get { return m_Size; } set { m_Size = value; } }
            public float rotation { get { return m_Rotation; } set { m_Rotation = value; } }
            public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
            public Color32 color { get { return m_Color; } set { m_Color = value; } }
            public float randomValue { get { return m_RandomValue; } set { m_RandomValue = value; } }
        }

        private enum PlayState { Auto, Playing, Paused, Stopped }

        private float m_Duration = 5f;
        private bool m_Loop = true;
        private bool m_PlayOnAwake = true;
        private float m_StartSize = 1f;
        private float m_StartSpeed = 5f;
        private float m_StartLifetime = 5f;
        private float m_StartDelay;
        private float m_StartRotation;
        private Color m_StartColor = Color.white;
        private float m_EmissionRate = 10f;
        private bool m_EnableEmission = true;
        private int m_MaxParticles = 1000;
        private float m_PlaybackSpeed = 1f;
        private float m_GravityModifier;

        // Playback state: a clone starts afresh.
        [NonSerialized] private PlayState state = PlayState.Auto;
        [NonSerialized] private float playStart;
        [NonSerialized] private float pausedAt;
        [NonSerialized] private Particle[] particles = new Particle[0];

        public float duration { get { return m_Duration; } set { m_Duration = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
        public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
        public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        public float startDelay { get { return m_StartDelay; } set { m_StartDelay = value; } }
        public float startRotation { get { return m_StartRotation; } set { m_StartRotation = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public float emissionRate { get { return m_EmissionRate; } set { m_EmissionRate = value; } }
        public bool enableEmission { get { return m_EnableEmission; } set { m_EnableEmission = value; } }
        public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }
        public float playbackSpeed { get { return m_PlaybackSpeed; } set { m_PlaybackSpeed = value; } }
        public float gravityModifier { get { return m_GravityModifier; } set { m_GravityModifier = value; } }

        // Playing until Stop/Pause; a system that does not loop stops by itself after duration + startLifetime.
        // Until Play or Stop is called, playOnAwake decides, counting from the system's creation.
        public bool isPlaying
        {
            get
            {
                if (state == PlayState.Paused || state == PlayState.Stopped)
                    return false;
                if (state == PlayState.Auto && !m_PlayOnAwake)
                    return false;
                return m_Loop || Time.time - playStart < m_StartDelay + m_Duration + m_StartLifetime;
            }
        }

        public bool isPaused { get { return state == PlayState.Paused; } }
        public bool isStopped { get { return !isPlaying && !isPaused; } }

        // Seconds into the current cycle.
        public float time
        {
            get
            {
                if (state == PlayState.Paused)
                    return pausedAt;
                if (!isPlaying)
                    return 0f;
                float t = Time.time - playStart;
                return m_Loop && m_Duration > 0f ? t % m_Duration : Math.Min(t, m_Duration);
            }
        }

        /// <summary>
        /// Particles only come from Emit and SetParticles and leave only through Clear or
        /// SetParticles: nothing ages, moves or spawns them over time, so emissionRate,
        /// enableEmission, startSpeed and gravityModifier are only stored, unlike Unity's running
        /// simulation.
        /// </summary>
        public int particleCount { get { return particles.Length; } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (ps.state == PlayState.Paused)
                    ps.playStart = Time.time - ps.pausedAt;
                else if (!ps.isPlaying)
                    ps.playStart = Time.time;
                ps.state = PlayState.Playing;
            }
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
                ps.state = PlayState.Stopped;
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (ps.isPlaying)
                {
                    ps.pausedAt = ps.time;
                    ps.state = PlayState.Paused;
                }
            }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
                ps.particles = new Particle[0];
        }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
                if (ps.isPlaying || ps.particles.Length > 0)
                    return true;
            return false;
        }

        public void Emit(int count)
        {
            int n = Math.Max(0, Math.Min(count, m_MaxParticles - particles.Length));
            Particle[] more = new Particle[particles.Length + n];
            Array.Copy(particles, more, particles.Length);
            // Velocity, rotation, angular velocity and random value stay zero, unlike Unity, which
            // also gives each new particle a velocity from startSpeed.
            for (int i = particles.Length; i < more.Length; i++)
            {
                more[i].position = transform.position;
                more[i].size = m_StartSize;
                more[i].color = m_StartColor;
                more[i].lifetime = m_StartLifetime;
                more[i].startLifetime = m_StartLifetime;
            }
            particles = more;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            size = Math.Max(0, Math.Min(size, Math.Min(particles.Length, m_MaxParticles)));
            this.particles = new Particle[size];
            Array.Copy(particles, this.particles, size);
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, this.particles.Length);
            Array.Copy(this.particles, particles, n);
            return n;
        }

        internal override void OnCreated()
        {
            base.OnCreated();
            playStart = Time.time;
        }

        private List<ParticleSystem> Targets(bool withChildren)
        {
            List<ParticleSystem> result = new List<ParticleSystem>();
            result.Add(this);
            if (withChildren)
                CollectChildren(transform, result);
            return result;
        }

        private static void CollectChildren(Transform t, List<ParticleSystem> result)
        {
            foreach (Transform child in t)
            {
                ParticleSystem ps = child.GetComponent<ParticleSystem>();
                if (ps != null)
                    result.Add(ps);
                CollectChildren(child, result);
            }
        }
    }
}
