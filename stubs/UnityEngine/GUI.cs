// Stand-in for Unity's immediate-mode GUI: records what this frame drew (text, place, colour) so the
// host can print the screen. No drawing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        /// <summary>Stand-in only: one thing drawn this frame; text is null for a texture.</summary>
        public struct Drawn
        {
            public string text;
            public Rect rect;
            public Color color;
        }

        internal static readonly List<Drawn> drawn = new List<Drawn>();

        /// <summary>Stand-in only: what OnGUI drew in the last frame.</summary>
        public static IReadOnlyList<Drawn> LastFrame => drawn;

        public static Color color = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) =>
            drawn.Add(new Drawn { text = text, rect = position, color = color });

        public static void DrawTexture(Rect position, Texture image) =>
            drawn.Add(new Drawn { rect = position, color = color });

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) =>
            drawn.Add(new Drawn { rect = position, color = color });
    }
}
