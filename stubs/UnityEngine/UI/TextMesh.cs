// Stand-in for UnityEngine.TextMesh (Unity engine): keeps its text and style, nothing drawn.
using System;

namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public float offsetZ { get; set; }
        public int tabSize { get; set; } = 4;
        public bool richText { get; set; } = true;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
    }
}
