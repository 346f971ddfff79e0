/*
 * Fills and runs the collection screen, with one page per world, from the treasure database and
 * the player's saved treasures. PrepCollections runs on enable and again on intro start. It works
 * out which worlds are unlocked, shows owned items, progress and collect buttons, and picks the
 * page to start on. OnIntroEnd starts the scroll snap and opens the suitcases of opened worlds,
 * OnOutroStart stops the snap, and OnOutroEnd resets the suitcases around the snap's last start
 * world. A collect button raises CollectClickEvent with its world's index.
 */
namespace QuameVio.BubbleShooter
{
    using System;
    using System.Collections.Generic;
    using Frameworks.Localization;
    using ZallaVan;
    using UnityEngine;
    using UnityEngine.UI;

    public class CollectionPopup : ConfirmPopup
    {
        [SerializeField]
        private ScrollRectSnap_CS scrollSnap;
        /// <summary>
        /// Indexed by world: page i shows the treasures the database returns for world i.
        /// </summary>
        [SerializeField]
        private List<CollectionPage> collectionPages;
        [SerializeField]
        private List<Button> closeButtons;

        [SerializeField]
        private TreasureHuntItemDatabase m_itemDatabase;
        /// <summary>
        /// Raised with the world index when a ready-to-collect reward button is pressed.
        /// </summary>
        public event Action<int> CollectClickEvent;

        public TreasureHuntItemDatabase itemDatabase
        {
            get
            {
                // When no database is assigned, this logs an error and takes the one from a
                // PopupPlaygroundController in the scene, so such an object has to exist.
                if(m_itemDatabase == null)
				{
					Debug.LogError("Looking for null Object!");
                    m_itemDatabase = FindObjectOfType<PopupPlaygroundController>().treasureDatabase;
                }
                return m_itemDatabase;
            }
            set
            {
                m_itemDatabase = value;
            }
        }

        protected override void OnEnable()
        {
            foreach(Button closeButton in closeButtons)
            {
                // Every close button and the confirm button close the popup the same way, through
                // OnConfirmClicked.
                closeButton.onClick.AddListener(OnConfirmClicked);
            }
            if (confirmButton)
            {
                confirmButton.onClick.AddListener(OnConfirmClicked);
            }
            PrepCollections();
        }

        protected override void OnDisable()
        {
            foreach (Button closeButton in closeButtons)
            {
                if (closeButton)
                {
                    closeButton.onClick.RemoveListener(OnConfirmClicked);
                }
            }
            if (confirmButton)
            {
                confirmButton.onClick.RemoveListener(OnConfirmClicked);
            }
        }

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();

            if(scrollSnap != null)
            {
                // The snap is set up only after the intro has ended, and is then given the page
                // list.
                scrollSnap.SetupSnap();
                scrollSnap.collectionPages = collectionPages;
            }

            foreach (CollectionPage page in collectionPages)
            {
                // The animator is read first so that a suitcase that is already open is not set
                // again.
                if (page.isWorldOpened && !page.suitcaseAnimator.GetBool("Open"))
                {
                    page.suitcaseAnimator.SetBool("Open", true);
                }
            }
        }

        protected override void OnOutroStart()
        {
            base.OnOutroStart();
            if(scrollSnap != null)
            {
                scrollSnap.EndSnap();
            }
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            PrepCollections();
        }

        protected void OnCollectRewardPressed(int _worldIndex)
        {
            if(CollectClickEvent != null)
            {
                CollectClickEvent.Invoke(_worldIndex);
            }
        }

		protected override void OnOutroEnd()
		{
			base.OnOutroEnd();

            // Returns the animators to the layout PrepCollections produces, with the snap's last
            // start world closed.
            SetOpenedWorlds(scrollSnap.lastWorldToStartOn);
		}

        /// <summary>
        /// Sets Open on every opened world except worldToBeReopened, then clears Open on that one
        /// so its suitcase can animate open again. An out-of-range index, such as -1 when no start
        /// page was found, clears page 0 instead, so at least one page must exist.
        /// </summary>
        private void SetOpenedWorlds(int worldToBeReopened)
        {
            for (int i = 0; i < collectionPages.Count; i++)
            {
                if (i != worldToBeReopened && collectionPages[i].isWorldOpened)
                {
                    collectionPages[i].suitcaseAnimator.SetBool("Open", true);
                }
            }
            if (worldToBeReopened >= 0 && worldToBeReopened < collectionPages.Count)
            {
                collectionPages[worldToBeReopened].suitcaseAnimator.SetBool("Open", false);
            }
            else
            {
                collectionPages[0].suitcaseAnimator.SetBool("Open", false);
            }
        }

		protected override void Update()
		{
			// No base update while the popup is hidden or during either transition.
			if (!isOn || isTransitioningIn || isTransitioningOut)
			{
				return;
			}

			base.Update();
		}

        private void PrepCollections()
        {
            int highestWorldIndex = LocalLevelDatabase.GetWorldIndex(SaveService.instance.playerData.highestLevelAttemptedIndex + 1);
            // Stays -1 until a world with a full, uncollected set or the last collected treasure
            // gives a page to start on.
            int indexToStartOn = -1;

            for (int i = 0; i < collectionPages.Count; i++)
            {
                // Per-iteration copy of i for the collect-button lambda to capture. A for loop's
                // variable is shared across iterations, so capturing i would give every button the
                // final value.
                int worldIndex = i;
                TreasureData[] treasures = itemDatabase.GetTreasures(worldIndex);
                // Reset on each call. A world counts as unlocked once the player owns any one of
                // its treasures. The opened flag is only ever set to true here.
                collectionPages[i].worldUnlocked = false;

                foreach (TreasureData treasure in treasures)
                {
                    if (SaveService.instance.playerData.HasTreasure(treasure.treasureId))
                    {
                        collectionPages[i].worldUnlocked = true;
                        collectionPages[i].SetWorldOpened(true);
                        break;
                    }
                }

                if (!collectionPages[i].worldUnlocked)
                {
                    collectionPages[i].titleText.text = "????";
                }
                else
                {
                    TextWithFieldLocalizer localizer = collectionPages[i].titleText.gameObject.GetComponentInChildren<TextWithFieldLocalizer>();
                    if (localizer != null)
                    {
                        localizer.PushRefresh();
                    }
                }

                collectionPages[i].progressBar.gameObject.SetActive(collectionPages[i].worldUnlocked);
                collectionPages[i].progressText.gameObject.SetActive(collectionPages[i].worldUnlocked);
                // Listeners are cleared because PrepCollections runs on both enable and intro
                // start, and they would otherwise stack.
                collectionPages[i].collectButton.onClick.RemoveAllListeners();
                collectionPages[i].collectButton.interactable = false;

                int unlockedItems = 0;
                for (int j = 0; j < collectionPages[i].itemImages.Count; j++)
                {
                    // Each slot is hidden first and shown only for an owned treasure in an
                    // unlocked world. A slot with no matching treasure only logs an error.
                    collectionPages[i].itemImages[j].gameObject.SetActive(false);
                    if (j < treasures.Length)
                    {
                        string treasureId = treasures[j].treasureId;
                        if (collectionPages[i].worldUnlocked && SaveService.instance.playerData.HasTreasure(treasureId))
                        {
                            collectionPages[i].itemImages[j].gameObject.SetActive(true);
                            collectionPages[i].itemImages[j].sprite = treasures[j].itemTexture;
                            unlockedItems++;
                        }
                    }
                    else
                    {
                        Debug.LogError("Something is wrong with the counts on treasure chest items.  World index - " + i + " (" + collectionPages[i].title + ") Only has " + treasures.Length + " treasures and we are expecting - " + collectionPages[i].itemImages.Count);
                    }
                }
                if (collectionPages[i].worldUnlocked)
                {
                    collectionPages[i].completeGO.SetActive(false);
                    collectionPages[i].normalGO.SetActive(true);
                    collectionPages[i].collectButton.gameObject.SetActive(false);
                    TextWithFieldLocalizer localizer = collectionPages[i].descritionText.gameObject.GetComponentInChildren<TextWithFieldLocalizer>();
                    if (localizer != null)
                    {
                        localizer.PushRefresh();
                    }

                    // A full set is four items, so owning 3 gives a fill of 0.75.
                    collectionPages[i].progressBar.fillAmount = (unlockedItems > 0) ? unlockedItems / 4.0f : 0;
                    collectionPages[i].progressBar.color = Color.white;
                    // Slot 2 shows when fewer than two items are owned and slot 3 when fewer than
                    // three. With 2 owned, slot 2 is hidden and slot 3 is shown.
                    collectionPages[i].heartSlot2.gameObject.SetActive(unlockedItems < 2);
                    collectionPages[i].heartSlot3.gameObject.SetActive(unlockedItems < 3);

                    // Full set whose reward has not been taken: only the collect button shows, the
                    // bar turns green, and the first such world becomes the start page.
                    if (unlockedItems == 4 && !SaveService.instance.playerData.IsTreasureRewardCollected(i))
                    {
                        collectionPages[i].normalGO.SetActive(false);
                        collectionPages[i].completeGO.SetActive(false);
                        collectionPages[i].collectButton.gameObject.SetActive(true);
                        collectionPages[i].collectButton.interactable = true;
                        collectionPages[i].collectButton.onClick.AddListener(() =>
                        {
                            OnCollectRewardPressed(worldIndex);
                        });
                        collectionPages[i].progressBar.color = Color.green;
                        if (indexToStartOn == -1)
                        {
                            indexToStartOn = i;
                        }
                    }
                    else if (unlockedItems == 4)
                    {
                        // Full set whose reward has already been collected shows the complete
                        // state.
                        collectionPages[i].normalGO.SetActive(false);
                        collectionPages[i].completeGO.SetActive(true);
                        collectionPages[i].collectButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        collectionPages[i].normalGO.SetActive(true);
                        collectionPages[i].completeGO.SetActive(false);
                        collectionPages[i].collectButton.gameObject.SetActive(false);
                        collectionPages[i].progressText.text = unlockedItems + "/4";
                    }
                }
                else
                {
                    // Locked worlds name their unlocking level, one-based from the first
                    // treasure's levelIndex (14 shows 15), so every world needs at least one
                    // treasure.
                    collectionPages[i].descritionText.text = string.Format(Localization.GetText("Collection_Unlocks_On"), treasures[0].levelIndex + 1);
                }
            }
            
            if(indexToStartOn == -1)
            {
                // Fallback: start on the world that holds the most recently collected treasure. If
                // that treasure is not found, the index stays -1.
                string lastUnlockedTreasureId = SaveService.instance.playerData.GetLastCollectedTreasure();
                TreasureData treasureData = itemDatabase.GetTreasureData(lastUnlockedTreasureId);
                if (treasureData != null)
                {
                    indexToStartOn = LocalLevelDatabase.GetWorldIndex(treasureData.levelIndex);
                }
            }

            if (scrollSnap != null)
            {
                // The start page and suitcase states are applied only when a snap is present.
                scrollSnap.SetWorldToStartOn(indexToStartOn);
                SetOpenedWorlds(indexToStartOn);
            }
        }
    }


    /// <summary>
    /// Inspector-filled UI references for one world's page, plus runtime flags that PrepCollections
    /// writes.
    /// </summary>
    [Serializable]
    public class CollectionPage
    {
        public string title;
        public Text titleText;
        public List<Image> itemImages;
        public Image progressBar;
        public Text progressText;
        public Image suitcaseImage;
        public Button collectButton;
        public Text descritionText;
        public Image heartSlot2;
        public Image heartSlot3;
        public Animator suitcaseAnimator;
        public GameObject completeGO;
        public GameObject normalGO;

        /// <summary>
        /// Recomputed on every PrepCollections call.
        /// </summary>
        [HideInInspector] public bool worldUnlocked;
        /// <summary>
        /// Read-only and changed only through SetWorldOpened. OnIntroEnd and SetOpenedWorlds read
        /// it to decide which suitcases open.
        /// </summary>
        public bool isWorldOpened {
            get {
                return m_isWorldOpened;
            }
        }
        private bool m_isWorldOpened;
        public void SetWorldOpened(bool opened)
        {
            m_isWorldOpened = opened;
        }
    }
}
