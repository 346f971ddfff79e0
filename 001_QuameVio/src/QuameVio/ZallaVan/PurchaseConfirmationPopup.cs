using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// This class displays a confirm-cancel popup asking the player if they're sure they want to make a purchase.
	/// </summary>
	public class PurchaseConfirmationPopup : BubbleShooter.ConfirmCancelPopup
	{
        #region Inspector Variables
#pragma warning disable 649
        [SerializeField] private Text costLabelUI;
#pragma warning restore 649
		#endregion // Inspector

		#region Accessors	
        /// <summary>
        /// Reads and writes the label directly, so costLabelUI must be assigned before this is
        /// used.
        /// </summary>
        public string costLabel
        {
            get { return costLabelUI.text; }
            set { costLabelUI.text = value; }
        }
		#endregion // Accessors
	}
}
