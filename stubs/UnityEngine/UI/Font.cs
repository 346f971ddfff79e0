// Stand-in for UnityEngine.Font, FontStyle, TextAnchor, HorizontalWrapMode and VerticalWrapMode (Unity engine): named font asset, no glyphs.
using System;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public int fontSize { get; private set; }
        public bool dynamic { get { return true; } }

        /// <summary>
        /// Always true here, and dynamic is always true too, while Unity checks the font's actual
        /// glyphs and asset type.
        /// </summary>
        public bool HasCharacter(char c) { return true; }
    }
}
