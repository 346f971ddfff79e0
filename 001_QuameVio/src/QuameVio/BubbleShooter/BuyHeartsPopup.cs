/*
 * Shows a popup for buying lives, with the heart cost, the current life count and a countdown to
 * the next heart, and passes the ask-friends button on as an event. OnEnable wires the button and
 * fills in the cost. OnIntroStart sets the title and count and starts the countdown, which Update
 * runs until OnOutroEnd stops it. Callers set currentLives and timeLeftOnHeart before the intro
 * starts.
 */
namespace QuameVio.BubbleShooter
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using Utils;

    public class BuyHeartsPopup : ConfirmCancelPopup
    {
        [SerializeField]
        protected Text heartTimer;

        [SerializeField]
        protected Text popupTitle;

        [SerializeField]
        protected Text popupText;

        [SerializeField]
        protected Text costText;

        [SerializeField]
        protected Button askFriendsButton;

        public Text askFriendsButtonText;

        [HideInInspector]
        public int currentLives;

        /// <summary>
        /// Seconds until the next heart. Update lowers it by unscaled time, so the countdown keeps
        /// running when Time.timeScale is 0.
        /// </summary>
        [HideInInspector]
        public float timeLeftOnHeart = 30f;

        /// <summary>
        /// True from intro start to outro end. While it is false, Update returns before base.Update
        /// runs.
        /// </summary>
        private bool isUpdating;

        public event Action OnAskFriendsButtonClicked;


        protected override void OnEnable()
        {
            base.OnEnable();

            askFriendsButton.onClick.AddListener(OnAskFriendsClicked);

            costText.text = MiscUtils.AddCommasToNumber(global::GameConstants.ints["HEART_COST"]);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (askFriendsButton)
            {
                askFriendsButton.onClick.RemoveListener(OnAskFriendsClicked);
            }
        }


        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            if (currentLives == 0)
            {
                popupTitle.text = "Out of Lives";
                popupText.text = "O";
            }
            else
            {
                popupTitle.text = "Buy More Lives";
                popupText.text = string.Empty + currentLives;
            }


            isUpdating = true;
        }

        protected override void OnOutroEnd()
        {
            base.OnOutroEnd();

            isUpdating = false;
        }

        protected override void Update()
        {
            if (!isUpdating)
            {
                return;
            }

            base.Update();

            timeLeftOnHeart -= Time.unscaledDeltaTime;

            // Only whole seconds are shown: 125.7 becomes 2 min 5 s and reads "02:05". Hours are
            // dropped, so 3700 s reads "01:40".
            var span = new TimeSpan(0, 0, (int)timeLeftOnHeart);
            heartTimer.text = span.Minutes.ToString("00:") + span.Seconds.ToString("00");
        }

        protected void OnAskFriendsClicked()
        {
            if (OnAskFriendsButtonClicked != null)
            {
                OnAskFriendsButtonClicked();
            }
        }
    }


}
