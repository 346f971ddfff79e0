// Stand-in for UnityEngine.UI.Text (Unity UI): keeps its string and style; preferred size is estimated from the character count, no glyphs.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private Font m_Font;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        protected Text() { }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text))
                        return;
                    m_Text = "";
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public Font font { get { return m_Font; } set { m_Font = value; SetAllDirty(); } }
        /// <summary>
        /// Unity skips a value equal to the current one and, where the setting changes the text's
        /// size, also marks layout dirty; these setters mark only vertices dirty, on every call.
        /// </summary>
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; SetVerticesDirty(); } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; SetVerticesDirty(); } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; SetVerticesDirty(); } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; SetVerticesDirty(); } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; SetVerticesDirty(); } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; SetVerticesDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; SetVerticesDirty(); } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; SetVerticesDirty(); } }

        string[] VisibleLines()
        {
            string s = m_Text ?? "";
            if (m_RichText)
                s = Regex.Replace(s, "</?(b|i|size|color|material|quad)(=[^>]*)?>", "");
            return s.Split('\n');
        }

        // Estimate: an average glyph is half the font size wide; a line is fontSize * lineSpacing high.
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in VisibleLines())
                    longest = Math.Max(longest, line.Length);
                return longest * m_FontSize * 0.5f;
            }
        }

        /// <summary>
        /// Lines are split only at newlines. Unity wraps to the rect's width when it measures
        /// height; here wrap and overflow modes play no part, so a single line of any length gives
        /// fontSize * lineSpacing (14 with the defaults).
        /// </summary>
        public virtual float preferredHeight
        {
            get { return VisibleLines().Length * m_FontSize * m_LineSpacing; }
        }
    }
}
