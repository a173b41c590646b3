// Stand-in for Unity's Screen (UnityEngine): a fixed 1024 x 768 window, nothing is shown.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1024;

        public static int height { get; internal set; } = 768;

        public static bool showCursor { get; set; } = true;

        public static bool fullScreen { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
