// Stand-in for Unity's immediate-mode GUI and GL (UnityEngine: GUI, GUILayout, GUIStyle, GUIContent, GL, Cursor): records text and state, draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public Texture image;
        public string tooltip;

        public GUIContent() : this(string.Empty, null, string.Empty) { }
        public GUIContent(string text) : this(text, null, string.Empty) { }
        public GUIContent(Texture image) : this(string.Empty, image, string.Empty) { }
        public GUIContent(string text, Texture image) : this(text, image, string.Empty) { }
        public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }

        /// <summary>
        /// Each read builds a fresh GUIContent here, unlike Unity, where none is one shared static
        /// instance, so a change made to it here never reaches later reads.
        /// </summary>
        public static GUIContent none { get { return new GUIContent(string.Empty); } }
    }

    public class GUIStyle
    {
        public string name = string.Empty;
        public int fontSize;
        public bool wordWrap;
        public bool richText = true;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            richText = other.richText;
        }

        public static GUIStyle none { get { return new GUIStyle(); } }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        // The texts that GUI.Label/Box/Button and GUILayout.Label showed in this frame's OnGUI, in call order.
        public static List<string> FrameLabels = new List<string>();

        public static int depth { get; set; }
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static bool enabled = true;
        public static string tooltip = string.Empty;

        // Called by Engine.Frame before the frame's OnGUI calls.
        internal static void InternalBeginFrame()
        {
            FrameLabels.Clear();
        }

        internal static void Record(string text)
        {
            if (!string.IsNullOrEmpty(text))
                FrameLabels.Add(text);
        }

        public static void Label(Rect position, string text) { Record(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Record(text); }
        public static void Label(Rect position, GUIContent content) { Record(content != null ? content.text : null); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Record(content != null ? content.text : null); }
        public static void Label(Rect position, Texture image) { }

        public static void Box(Rect position, string text) { Record(text); }
        public static void Box(Rect position, string text, GUIStyle style) { Record(text); }
        public static void Box(Rect position, GUIContent content) { Record(content != null ? content.text : null); }
        public static void Box(Rect position, Texture image) { }

        // Nobody clicks immediate-mode buttons here: always false.
        public static bool Button(Rect position, string text) { Record(text); return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { Record(text); return false; }
        public static bool Button(Rect position, GUIContent content) { Record(content != null ? content.text : null); return false; }
        public static bool Button(Rect position, Texture image) { return false; }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }

    public static class GUILayout
    {
        /// <summary>
        /// The layout options are ignored and nothing is laid out, unlike Unity, where they size
        /// and place the element in the automatic layout.
        /// </summary>
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Record(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Record(text); }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { GUI.Record(content != null ? content.text : null); }
        public static void Box(string text, params GUILayoutOption[] options) { GUI.Record(text); }
        public static bool Button(string text, params GUILayoutOption[] options) { GUI.Record(text); return false; }
    }

    // Immediate-mode drawing: only the state is kept.
    public sealed class GL
    {
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;

        private static int matrixDepth;

        public static bool wireframe { get; set; }

        // The mode of the open Begin, or -1 outside Begin/End.
        internal static int currentMode = -1;
        internal static int vertexCount;
        internal static UnityEngine.Color currentColor = UnityEngine.Color.white;
        internal static int stackDepth { get { return matrixDepth; } }

        public static void Begin(int mode)
        {
            currentMode = mode;
            vertexCount = 0;
        }

        public static void End() { currentMode = -1; }
        public static void Vertex3(float x, float y, float z) { vertexCount++; }
        public static void Vertex(Vector3 v) { vertexCount++; }
        public static void TexCoord2(float x, float y) { }
        public static void Color(Color c) { currentColor = c; }
        public static void PushMatrix() { matrixDepth++; }

        public static void PopMatrix()
        {
            if (matrixDepth > 0)
                matrixDepth--;
        }

        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        /// <summary>
        /// Clears nothing, unlike Unity, which clears the depth and/or colour of the current render
        /// target, the colour to backgroundColor.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public sealed class Cursor
    {
        // The cursor image last set (null: the system's arrow).
        internal static Texture2D texture;
        internal static Vector2 hotspot;
        internal static CursorMode mode;

        /// <summary>
        /// The cursor is only stored for reading back, while Unity swaps the shown mouse cursor for
        /// the texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
            mode = cursorMode;
        }
    }
}
