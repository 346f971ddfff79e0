/*
 * Adds one wallet popup to PopupService and keeps it in a static field, so every instance shares
 * it. The wallet is created from the prefab on the first CachePopups call that has a prefab, and
 * it is parented to the wallet attach point. It is shown or hidden each time a popup starts its
 * intro or outro, following that popup's PopupWalletConfiguration.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.Models;

namespace QuameVio.ZallaVan
{
    public class ZallaVanPopupService : PopupService
    {
        [SerializeField]
        private GameObject walletPrefab;

        [SerializeField]
        private Transform walletAttatchPoint;

        protected static IPopup s_wallet;

        public override void CachePopups()
        {
			// Creates the wallet only once; later calls, from this or another instance, reuse the
			// existing wallet.
			if (s_wallet == null && walletPrefab) 
			{
				GameObject go = Instantiate<GameObject>(walletPrefab);

				s_wallet = go.GetComponent<IPopup>();

				// set wallet parent
				go.transform.SetParent(walletAttatchPoint);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}

			base.CachePopups();
        }

        protected override void AttachPopupsToAttachPoint()
        {
            base.AttachPopupsToAttachPoint();

            if (s_wallet != null)
            {
                (s_wallet as MonoBehaviour).transform.SetParent(walletAttatchPoint);
				(s_wallet as MonoBehaviour).transform.localPosition = Vector3.zero;
				(s_wallet as MonoBehaviour).transform.localScale = Vector3.one;
            }
        }

        protected override void OnPreLevelLoad()
        {
            base.OnPreLevelLoad();

			if (s_wallet != null) 
			{
				(s_wallet as MonoBehaviour).transform.SetParent(s_popupManager.gameObject.transform);
				s_wallet.isOn = false;
			}
        }

        protected override void OnPopupIntroStarted(IPopup popup)
        {	
			if (s_wallet != null) 
			{
				var item = (popup as MonoBehaviour).GetComponent<PopupWalletConfiguration>();
				s_wallet.isOn = item && item.showWallet;
			}

            base.OnPopupIntroStarted(popup);
        }

        protected override void OnPopupOutroStarted(IPopup popup)
        {
			// If no active popup is left, the wallet hides; otherwise it follows the setting of
			// the popup whose outro started.
			if (s_wallet != null && s_popupManager.activePopup == null)
				s_wallet.isOn = false;
			else if (s_wallet != null)
			{
				var item = (popup as MonoBehaviour).GetComponent<PopupWalletConfiguration>();
				s_wallet.isOn = item && item.showWallet;
			}
            base.OnPopupOutroStarted(popup);
        }
    }
}
