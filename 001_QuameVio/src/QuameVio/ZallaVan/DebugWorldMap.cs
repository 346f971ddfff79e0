/*
 * Holds references for a world map screen with debug toggles, and when it starts it destroys the
 * settings button and settings popup.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio;

namespace QuameVio.ZallaVan {
	public class DebugWorldMap: MonoBehaviour {
		public PopupService popupService;

		CanvasGroup mapCanvasGroup;

		
		[SerializeField]
		private CanvasGroup hudCanvasGroup;
		[SerializeField]
		private Button settingsButton;
		[SerializeField]
		private Button closeSettingsButton;
		[SerializeField]
		private AnimatorPopup settingsPopup;
		public Toggle toggle1;
		public Toggle toggle2;
		public Toggle toggle3;

		void Start() {
			Destroy(settingsButton.gameObject);
			Destroy(settingsPopup.gameObject);
		}
	}
}
