/*
 * Fills a localized format string with the values in fields and writes the result to the Text on
 * the same object. RefreshText looks up id through Localization.GetText and passes fields to
 * string.Format as its arguments, then rescales the text when useBestFit is on. Start and every
 * SetField call each trigger a refresh.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
    public class TextWithFieldLocalizer: BaseLocalizer
    {
        private Text m_text;
        public bool useBestFit = true;

        public string[] fields = new string[5];	// This is kind of weak, but we can fill up fields despite having more than 5 of them.

        /// <summary>
        /// Finds the Text on first use and caches it; while none is found, every access logs an
        /// error.
        /// </summary>
        private Text text
        {
            get
            {
                if (m_text == null)
                {
                    m_text = GetComponent<Text>();
                }
                if (m_text == null)
                {
                    Debug.LogError("TextWithFieldLocalizer is on this game object but it has no text component - " + gameObject.name);
                }
                return m_text;
            }
        }

        protected override void Start()
        {
            PushRefresh();
            base.Start();
        }


        [ContextMenu("update text")]
        public void PushRefresh()
        {
            RefreshText();
        }


        public void SetField(int field, string value)
        {
            if (fields == null)
            {
                fields = new string[5];
            }
            fields[field] = value;
            RefreshText();
        }


        protected override void RefreshText()
        {
            // Placeholders index into fields, e.g. "Level {0}" with fields[0] = "7" gives "Level
            // 7"; null entries format as empty text.
            text.text = string.Format(Localization.GetText(id), fields);
            if (useBestFit)
            {
                text.UpdateTextScale();
            }
        }
    }
}
