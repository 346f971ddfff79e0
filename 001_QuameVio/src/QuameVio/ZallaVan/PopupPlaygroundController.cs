/*
 * Steps through every popup registered with a PopupService. Start reads the popup keys. The left,
 * right and toggle buttons, or the arrow and space keys, move a shared index, show the current key
 * in the label, close the open popup and open the selected one. Each action does nothing while the
 * service is transitioning. Pressing L loads the title scene through the loading screen.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class PopupPlaygroundController : MonoBehaviour
    {
        [SerializeField] private PopupService popupService;
        [SerializeField] private Text activePopupLabel;
        [SerializeField] private Button leftButton;
        [SerializeField] private Button rightButton;
        [SerializeField] private Button toggleButton;

		public TreasureHuntItemDatabase treasureDatabase;

        private int currentIndex;
        private int previousIndex;
        private int popupCount;
        private string[] keys;

        #region interaction methods

        // respond to "next" popup button being clicked
        private void OnNextClicked()
        {
            if (popupService.isTransitioning)
            {
                return;
            }

            currentIndex++;
            // Wraps forward: with four popups, index 3 becomes 4 and then 0.
            currentIndex %= popupCount;

            activePopupLabel.text = keys[currentIndex];

            // Closes the service's active popup only if one is open, and then opens the newly
            // selected popup.
            if (popupService.activePopup != null && popupService.activePopup.isOn)
            {
                popupService.ClosePopup(popupService.activePopup);
            }

            AnimatorPopup nextPopup = popupService.GetPopup<AnimatorPopup>(keys[currentIndex]);

            popupService.OpenPopup(nextPopup);
        }

        // respond to "previous" popup button being clicked
        private void OnPreviousClicked()
        {
			if (popupService.isTransitioning) 
			{
				return;
			}
			
			currentIndex--;

			// Wraps backward: from index 0 it moves to the last key.
			if (currentIndex < 0) 
			{
				currentIndex = popupCount - 1;
			}


			activePopupLabel.text = keys[currentIndex];

			if (popupService.activePopup != null && popupService.activePopup.isOn)
			{
				popupService.ClosePopup(popupService.activePopup);
			}

			AnimatorPopup nextPopup = popupService.GetPopup<AnimatorPopup>(keys[currentIndex]);

			popupService.OpenPopup(nextPopup);
        }

        // respond to "toggle" popup button being clicked
		private void OnToggleClicked()
		{
			if (popupService.isTransitioning) 
			{
				return;
			}

			AnimatorPopup nextPopup = popupService.GetPopup<AnimatorPopup>(keys[currentIndex]);

			// Toggles the popup at the current index without moving the index.
			if (nextPopup.isOn)
			{
				popupService.ClosePopup(nextPopup);
			}
			else
			{
				popupService.OpenPopup(nextPopup);
			}
		}
		#endregion

		#region unity methods

		// initial setup
		void Start()
		{
			currentIndex = 0;

			// The keys must exist before any button or key handler runs, because every handler
			// indexes into them.
			keys = popupService.GetKeys();
			popupCount = keys.Length;
			activePopupLabel.text = keys[currentIndex];
		}

        // notify buttons to subscribe to on-click events
        void OnEnable()
		{
			// Listeners are added on each enable and removed in OnDisable, so enabling again does
			// not register them twice.
			leftButton.onClick.AddListener(OnPreviousClicked);
			rightButton.onClick.AddListener(OnNextClicked);
			toggleButton.onClick.AddListener(OnToggleClicked);
        }

        // notify buttons to unsubscribe from on-click events
        void OnDisable()
        {
            leftButton.onClick.RemoveListener(OnPreviousClicked);
            rightButton.onClick.RemoveListener(OnNextClicked);
            toggleButton.onClick.RemoveListener(OnToggleClicked);
        }

		// check for keys
		void Update()
		{

			// Skips all key checks during a transition, on top of each handler's own guard.
			if (popupService.isTransitioning) 
			{
				return;
			}

			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				OnNextClicked();
			}

			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				OnPreviousClicked();
			}

			if (Input.GetKeyDown(KeyCode.Space))
			{
				OnToggleClicked();
			}

			if (Input.GetKeyDown(KeyCode.L))
			{
				LoadingScreen.LoadLevel(Scenes.Title.Name);
			}
		}
		#endregion
	}

}
