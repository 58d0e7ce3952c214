// Stand-in for Unity's immediate-mode GUI: OnGUI's labels and buttons are recorded each frame so the host can
// read them, and a button the host pressed by its text answers true once.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static readonly List<string> __labels = new List<string>();
        static readonly List<string> __buttons = new List<string>();
        static string __pressed;

        public static Color color = Color.white;

        /// <summary>The labels drawn in the last frame's OnGUI.</summary>
        public static IReadOnlyList<string> labels
        {
            get { return __labels; }
        }

        /// <summary>The buttons drawn in the last frame's OnGUI.</summary>
        public static IReadOnlyList<string> buttons
        {
            get { return __buttons; }
        }

        /// <summary>The host presses the GUI button with this text in the next OnGUI.</summary>
        public static void Press(string text)
        {
            __pressed = text;
        }

        internal static void __BeginFrame()
        {
            __labels.Clear();
            __buttons.Clear();
        }

        public static void Label(Rect position, string text)
        {
            __labels.Add(text);
        }

        public static bool Button(Rect position, string text)
        {
            __buttons.Add(text);
            if (__pressed == text)
            {
                __pressed = null;
                return true;
            }
            return false;
        }
    }
}
