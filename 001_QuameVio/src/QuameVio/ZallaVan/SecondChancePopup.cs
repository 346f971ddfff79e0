/*
 * Offers two ways to continue a level, adding bubbles or solving the puzzle, and turns each button
 * click into a C# event for the caller to handle. The cost labels are set from outside through two
 * string properties. Listeners are added in OnEnable and removed in OnDisable, so each enable adds
 * exactly one listener per button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class SecondChancePopup : ClosePopup
    {
        public event Action ClickAddBubblesButtonEvent;
        public event Action ClickSolvePuzzleButtonEvent;

        [SerializeField]
        private Button m_addBubblesButton = default(Button);
        [SerializeField]
        private Button m_solvePuzzleButton = default(Button);
        [SerializeField]
        private Text costLabelUIBubbles = default(Text);
        [SerializeField]
        private Text costLabelUISolve = default(Text);

        /// <summary>
        /// Reads and writes the bubble cost text; with no label assigned, the getter returns an
        /// empty string and the setter does nothing.
        /// </summary>
        public string costLabelBubbles
        {
            get
            {
                if (costLabelUIBubbles)
                {
                    return costLabelUIBubbles.text;
                }
                return string.Empty;
            }
            set
            {
                if (costLabelUIBubbles)
                {
                    costLabelUIBubbles.text = value;
                }
            }
        }

        /// <summary>
        /// Follows the same rule as costLabelBubbles, for the solve cost label.
        /// </summary>
        public string costLabelSolve
        {
            get
            {
                if (costLabelUISolve)
                {
                    return costLabelUISolve.text;
                }
                return string.Empty;
            }
            set
            {
                if (costLabelUISolve)
                {
                    costLabelUISolve.text = value;
                }
            }
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_addBubblesButton)
            {
                m_addBubblesButton.onClick.AddListener(OnClickAddBubblesButton);
            }
            if (m_solvePuzzleButton)
            {
                m_solvePuzzleButton.onClick.AddListener(OnClickSolvePuzzleButton);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_addBubblesButton)
            {
                m_addBubblesButton.onClick.RemoveListener(OnClickAddBubblesButton);
            }
            if (m_solvePuzzleButton)
            {
                m_solvePuzzleButton.onClick.RemoveListener(OnClickSolvePuzzleButton);
            }
        }

        private void OnClickAddBubblesButton()
        {
            if (ClickAddBubblesButtonEvent != null)
            {
                ClickAddBubblesButtonEvent();
            }
        }

        private void OnClickSolvePuzzleButton()
        {
            // The analytics event is sent on every click, even when no handler is subscribed to
            // ClickSolvePuzzleButtonEvent.
            Sony.Analytics.Basic_Event("Solve_puzzle_button");
            if (ClickSolvePuzzleButtonEvent != null)
            {
                ClickSolvePuzzleButtonEvent();
            }
        }
    }
}
