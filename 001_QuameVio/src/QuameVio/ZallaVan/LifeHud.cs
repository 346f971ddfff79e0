/*
 * Drives the lives display: the plus button, a timer label, one of three state objects, and any
 * number of life-count labels. Setting hasUnlimitedLives or hasFullLives re-derives the whole
 * layout, with unlimited taking precedence over full. Setting lifeCount writes the same number
 * into every count label. Clicks on the plus button are forwarded as UnlimitedClickEvent or
 * PlusClickEvent, depending on the unlimited flag at click time. Button listeners are added on
 * enable and removed on disable, so they follow the component's active state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan {
    public class LifeHud : MonoBehaviour {

        [SerializeField]
        Button plusButton;

        [SerializeField]
        Text timerText;

        [SerializeField]
        GameObject unlimitedObject;
		
        [SerializeField]
        GameObject fullObject;

        [SerializeField]
        GameObject notFullObject;

        [SerializeField]
        Text[] lifeCountTextList;

        bool m_hasUnlimitedLives;

        bool m_hasFullLives;

        int m_lifeCount;

        /// <summary>
        /// A public delegate field, so callers can add handlers with += or replace them all with =.
        /// It is raised only when hasUnlimitedLives is true at click time.
        /// </summary>
        public Action UnlimitedClickEvent;

        /// <summary>
        /// Raised on a plus click when lives are not unlimited, if any handler is attached.
        /// </summary>
        public Action PlusClickEvent;


        [SerializeField]
        private GameObject m_topLevelCheatStuff;

        [SerializeField]
        private Button m_cheatHourPlusButton;

        [SerializeField]
        private Button m_cheatHourMinusButton;

        [SerializeField]
        private Button m_cheatMinPlusButton;

        [SerializeField]
        private Button m_cheatMinMinusButton;


        #region Properties

        /// <summary>
        /// Reads and writes the timer label directly. The text is kept while the label is hidden in
        /// the full state.
        /// </summary>
        public string timer
        {
            get
            {
                return timerText.text;
            }

            set
            {
                timerText.text = value;
            }
        }

        public bool hasUnlimitedLives
        {
            get
            {
                return m_hasUnlimitedLives;
            }

            set
            {
                m_hasUnlimitedLives = value;

                // Each set refreshes the layout at once, so setting both flags in either order
                // gives the same final layout.
                UpdateUIStates();

            }
        }

        public bool hasFullLives
        {
            get
            {
                return m_hasFullLives;
            }

            set
            {
                m_hasFullLives = value;

                UpdateUIStates();
            }
        }

        public int lifeCount
        {
            get
            {
                return m_lifeCount;
            }

            set
            {
                // The value is stored without a range check and shown through ToString.
                m_lifeCount = value;

                // Every label receives the same text. An empty array leaves nothing to update.
                if (lifeCountTextList.Length > 0)
                {
                    for (int i = 0; i < lifeCountTextList.Length; ++i)
                    {
                        lifeCountTextList[i].text = m_lifeCount.ToString();
                    }
                }
            }
        }
        #endregion

        #region Public Methods

        public void SetPlusButtonInteractable(bool interactable)
        {
            plusButton.interactable = interactable;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Picks one of three mutually exclusive layouts. Unlimited shows the unlimited object and
        /// the timer. Full shows the full object only, with the timer hidden. Otherwise the
        /// not-full object and the timer show.
        /// </summary>
        void UpdateUIStates()
        {
            if (hasUnlimitedLives)
            {
                fullObject.gameObject.SetActive(false);
                unlimitedObject.gameObject.SetActive(true);
                notFullObject.gameObject.SetActive(false);
                timerText.gameObject.SetActive(true);

            }
			else if (hasFullLives)
            {
                fullObject.gameObject.SetActive(true);
                unlimitedObject.gameObject.SetActive(false);
                notFullObject.gameObject.SetActive(false);
                timerText.gameObject.SetActive(false);

            }
            else
            {
                fullObject.gameObject.SetActive(false);
                unlimitedObject.gameObject.SetActive(false);
                notFullObject.gameObject.SetActive(true);
                timerText.gameObject.SetActive(true);
            }
        }

        void Awake()
        {
            // Both flags start false, so until a caller sets them the HUD shows the not-full
            // layout with the timer.
            UpdateUIStates();
        }

        void OnEnable()
        {
            plusButton.onClick.AddListener(OnPlusButtonClicked);

            // The cheat panel is hidden every time the HUD is enabled.
            m_topLevelCheatStuff.SetActive(false);
            m_cheatHourPlusButton.onClick.AddListener(CheatHourPlusButtonClicked);
            m_cheatHourMinusButton.onClick.AddListener(CheatHourMinusButtonClicked);
            m_cheatMinPlusButton.onClick.AddListener(CheatMinPlusButtonClicked);
            m_cheatMinMinusButton.onClick.AddListener(CheatMinMinusButtonClicked);
        }

        void OnDisable()
        {
            // Unity's bool conversion is false for an unassigned or destroyed Button, so removal
            // is skipped in that case during teardown.
            if (plusButton)
            {
                plusButton.onClick.RemoveListener(OnPlusButtonClicked);
            }
            m_cheatHourPlusButton.onClick.RemoveListener(CheatHourPlusButtonClicked);
            m_cheatHourMinusButton.onClick.RemoveListener(CheatHourMinusButtonClicked);
            m_cheatMinPlusButton.onClick.RemoveListener(CheatMinPlusButtonClicked);
            m_cheatMinMinusButton.onClick.RemoveListener(CheatMinMinusButtonClicked);
        }

        void OnPlusButtonClicked()
        {
            // The flag is read at click time, so the same button raises a different event in the
            // two states.
            if (hasUnlimitedLives)
            {
                if (UnlimitedClickEvent != null)
                {
                    UnlimitedClickEvent();
                }
            }
            else if (PlusClickEvent != null)
            {
                PlusClickEvent();
            }
        }

        private void CheatHourPlusButtonClicked()
        {
            
        }
        private void CheatHourMinusButtonClicked()
        {
            
        }
        private void CheatMinPlusButtonClicked()
        {

        }
        private void CheatMinMinusButtonClicked()
        {

        }

 

        #endregion
    }
}
