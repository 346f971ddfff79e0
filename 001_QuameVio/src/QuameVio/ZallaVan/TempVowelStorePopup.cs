/*
 * Shows a five-slot vowel shop whose slot order A, E, I, O, U is fixed in code. Each slot has a
 * buy button, a free rewarded-video button, a button container and a text container. Clicks only
 * raise ButtonClickEvent or RewardedVideoClickEvent with the slot's letter; the subscriber decides
 * what happens and can call DisableLetter to swap that slot's buttons for its text. OnEnable
 * resets every slot to its button view and writes the booster cost into the labels, and
 * OnIntroStart may replace that cost with "Free".
 */
namespace QuameVio.ZallaVan
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using QuameVio.BubbleShooter;

    public class TempVowelStorePopup : ClosePopup
    {

        /// <summary>
        /// Only the first two entries are used, by the free-button show and hide methods.
        /// </summary>
        [SerializeField] private GameObject[] headers;
        [SerializeField] private Button buttonBuy1;
        [SerializeField] private Button buttonBuy2;
        [SerializeField] private Button buttonBuy3;
        [SerializeField] private Button buttonBuy4;
        [SerializeField] private Button buttonBuy5;
        [SerializeField] private Button buttonFree1;
        [SerializeField] private Button buttonFree2;
        [SerializeField] private Button buttonFree3;
        [SerializeField] private Button buttonFree4;
        [SerializeField] private Button buttonFree5;
        /// <summary>
        /// All icons in this array are moved together to one x position when the free buttons are
        /// shown or hidden.
        /// </summary>
        [SerializeField] private Transform[] vowelIcons;

        /// <summary>
        /// The code indexes this array from 0 to 4, so it needs at least five labels or the loops
        /// throw IndexOutOfRangeException.
        /// </summary>
        [SerializeField] private Text[] costLabels;

        [SerializeField] private GameObject buttonContainer1;
        [SerializeField] private GameObject buttonContainer2;
        [SerializeField] private GameObject buttonContainer3;
        [SerializeField] private GameObject buttonContainer4;
        [SerializeField] private GameObject buttonContainer5;

        [SerializeField] private GameObject textContainer1;
        [SerializeField] private GameObject textContainer2;
        [SerializeField] private GameObject textContainer3;
        [SerializeField] private GameObject textContainer4;
        [SerializeField] private GameObject textContainer5;

        /// <summary>
        /// Raised with the slot's uppercase vowel when a buy button is clicked.
        /// RewardedVideoClickEvent carries the same letter for the free buttons.
        /// </summary>
        public event Action<char> ButtonClickEvent;
        public event Action<char> RewardedVideoClickEvent;

        protected override void OnIntroStart()
        {
            // If the player holds at least one tracked vowel booster, every slot reads "Free".
            // With zero, each label shows the vowel booster cost passed through the
            // comma-formatting helper.
            if (SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel) > 0)
            {
                for (int i = 0; i < 5; i++)
                {
                    costLabels[i].text = "Free";
                }
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    costLabels[i].text = Utils.MiscUtils.AddCommasToNumber(TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_Vowel));
                }
            }
            base.OnIntroStart();
        }

        public void CheckIfRewardedVideoAllowed()
        {
        }

        /// <summary>
        /// EnableAllLetters runs first so that letters disabled during an earlier showing become
        /// buyable again. Each listener added here has a matching RemoveListener in OnDisable, so
        /// repeated enables do not stack callbacks.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            EnableAllLetters();

            buttonBuy1.onClick.AddListener(OnButton1Clicked);
            buttonBuy2.onClick.AddListener(OnButton2Clicked);
            buttonBuy3.onClick.AddListener(OnButton3Clicked);
            buttonBuy4.onClick.AddListener(OnButton4Clicked);
            buttonBuy5.onClick.AddListener(OnButton5Clicked);

            buttonFree1.onClick.AddListener(OnFreeButton1Clicked);
            buttonFree2.onClick.AddListener(OnFreeButton2Clicked);
            buttonFree3.onClick.AddListener(OnFreeButton3Clicked);
            buttonFree4.onClick.AddListener(OnFreeButton4Clicked);
            buttonFree5.onClick.AddListener(OnFreeButton5Clicked);

            // This always writes the paid cost. OnIntroStart overwrites it with "Free" when the
            // player holds a vowel booster, so whichever of the two runs last decides the labels.
            for (int i = 0; i < 5; i++)
            {
                costLabels[i].text = Utils.MiscUtils.AddCommasToNumber(TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_Vowel));
            }
        }

        protected override void OnDisable()
        {
            buttonBuy1.onClick.RemoveListener(OnButton1Clicked);
            buttonBuy2.onClick.RemoveListener(OnButton2Clicked);
            buttonBuy3.onClick.RemoveListener(OnButton3Clicked);
            buttonBuy4.onClick.RemoveListener(OnButton4Clicked);
            buttonBuy5.onClick.RemoveListener(OnButton5Clicked);
            buttonFree1.onClick.RemoveListener(OnFreeButton1Clicked);
            buttonFree2.onClick.RemoveListener(OnFreeButton2Clicked);
            buttonFree3.onClick.RemoveListener(OnFreeButton3Clicked);
            buttonFree4.onClick.RemoveListener(OnFreeButton4Clicked);
            buttonFree5.onClick.RemoveListener(OnFreeButton5Clicked);

            base.OnDisable();
        }

        /// <summary>
        /// Each free button passes its fixed vowel to one shared handler, while the buy buttons
        /// below raise their event directly.
        /// </summary>
        void OnFreeButton1Clicked() { OnFreeButtonClicked('A'); }
        void OnFreeButton2Clicked() { OnFreeButtonClicked('E'); }
        void OnFreeButton3Clicked() { OnFreeButtonClicked('I'); }
        void OnFreeButton4Clicked() { OnFreeButtonClicked('O'); }
        void OnFreeButton5Clicked() { OnFreeButtonClicked('U'); }

        /// <summary>
        /// This only raises the rewarded-video event and does not disable the slot, so the
        /// subscriber must call DisableLetter if the slot should close.
        /// </summary>
        void OnFreeButtonClicked(char vowel)
        {
            if (RewardedVideoClickEvent != null)
            {
                RewardedVideoClickEvent(vowel);
            }

        }

        /// <summary>
        /// The buy handlers use the same slot-to-letter order as the free handlers: button 1 is 'A'
        /// through button 5 is 'U'.
        /// </summary>
        void OnButton1Clicked()
        {
            if (ButtonClickEvent != null)
            {
                ButtonClickEvent('A');
            }
        }

        void OnButton2Clicked()
        {
            if (ButtonClickEvent != null)
            {
                ButtonClickEvent('E');
            }
        }

        void OnButton3Clicked()
        {
            if (ButtonClickEvent != null)
            {
                ButtonClickEvent('I');
            }
        }

        void OnButton4Clicked()
        {
            if (ButtonClickEvent != null)
            {
                ButtonClickEvent('O');
            }
        }

        void OnButton5Clicked()
        {
            if (ButtonClickEvent != null)
            {
                ButtonClickEvent('U');
            }
        }

        /// <summary>
        /// Puts every slot back in its purchasable state: button containers on and text containers
        /// off.
        /// </summary>
        public void EnableAllLetters()
        {
            buttonContainer1.gameObject.SetActive(true);
            buttonContainer2.gameObject.SetActive(true);
            buttonContainer3.gameObject.SetActive(true);
            buttonContainer4.gameObject.SetActive(true);
            buttonContainer5.gameObject.SetActive(true);

            textContainer1.gameObject.SetActive(false);
            textContainer2.gameObject.SetActive(false);
            textContainer3.gameObject.SetActive(false);
            textContainer4.gameObject.SetActive(false);
            textContainer5.gameObject.SetActive(false);
           
        }

        /// <summary>
        /// Swaps one slot from its buttons to its text. The match is exact and case-sensitive, so
        /// 'a' or any non-vowel leaves every slot unchanged.
        /// </summary>
        public void DisableLetter(char letter)
        {
            if (letter == 'A')
            {
                buttonContainer1.gameObject.SetActive(false);
                textContainer1.gameObject.SetActive(true);
            }
            else if (letter == 'E')
            {
                buttonContainer2.gameObject.SetActive(false);
                textContainer2.gameObject.SetActive(true);
            }
            else if (letter == 'I')
            {
                buttonContainer3.gameObject.SetActive(false);
                textContainer3.gameObject.SetActive(true);
            }
            else if (letter == 'O')
            {
                buttonContainer4.gameObject.SetActive(false);
                textContainer4.gameObject.SetActive(true);
            }
            else if (letter == 'U')
            {
                buttonContainer5.gameObject.SetActive(false);
                textContainer5.gameObject.SetActive(true);
            }


        }

        /// <summary>
        /// Sets the layout with free buttons: both headers and all five free buttons are shown, buy
        /// buttons move to local x 400 and vowel icons to x 200, all at y -48.
        /// </summary>
        private void ShowFreeButtons()
        {
            this.headers[0].SetActive(true);
            this.headers[1].SetActive(true);
            this.buttonFree1.gameObject.SetActive(true);
            this.buttonFree2.gameObject.SetActive(true);
            this.buttonFree3.gameObject.SetActive(true);
            this.buttonFree4.gameObject.SetActive(true);
            this.buttonFree5.gameObject.SetActive(true);

            this.buttonBuy1.transform.localPosition = new Vector3(400f, -48f, 0f);
            this.buttonBuy2.transform.localPosition = new Vector3(400f, -48f, 0f);
            this.buttonBuy3.transform.localPosition = new Vector3(400f, -48f, 0f);
            this.buttonBuy4.transform.localPosition = new Vector3(400f, -48f, 0f);
            this.buttonBuy5.transform.localPosition = new Vector3(400f, -48f, 0f);

            foreach (Transform i in this.vowelIcons)
                i.localPosition = new Vector3(200f, -48, 0f);
        }

        /// <summary>
        /// Sets the layout without free buttons: headers and free buttons are hidden, buy buttons
        /// move to x 525 and icons to x 285, keeping y -48. Each of the two layout methods sets the
        /// same objects to the opposite values of the other.
        /// </summary>
        private void HideFreeButtons()
        {
            this.headers[0].SetActive(false);
            this.headers[1].SetActive(false);
            this.buttonFree1.gameObject.SetActive(false);
            this.buttonFree2.gameObject.SetActive(false);
            this.buttonFree3.gameObject.SetActive(false);
            this.buttonFree4.gameObject.SetActive(false);
            this.buttonFree5.gameObject.SetActive(false);

            this.buttonBuy1.transform.localPosition = new Vector3(525f, -48f, 0f);
            this.buttonBuy2.transform.localPosition = new Vector3(525f, -48f, 0f);
            this.buttonBuy3.transform.localPosition = new Vector3(525f, -48f, 0f);
            this.buttonBuy4.transform.localPosition = new Vector3(525f, -48f, 0f);
            this.buttonBuy5.transform.localPosition = new Vector3(525f, -48f, 0f);

            foreach (Transform i in this.vowelIcons)
                i.localPosition = new Vector3(285, -48, 0f);
        }
    }
}
