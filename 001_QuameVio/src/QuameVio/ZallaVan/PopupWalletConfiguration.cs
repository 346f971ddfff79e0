/*
 * Per-popup flag telling ZallaVanPopupService whether the wallet shows with it.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class PopupWalletConfiguration : MonoBehaviour
    {
        public bool showWallet;
    }
}
