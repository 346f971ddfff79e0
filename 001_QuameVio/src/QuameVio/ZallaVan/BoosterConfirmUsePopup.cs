/*
 * Booster confirmation popup that shows the owned count and raises UseBoosterEvent with the loaded
 * booster on confirm, before the base confirm handling runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    public class BoosterConfirmUsePopup : BoosterConfirmationPopup
    {
        const string multiplyString = "x";

        int m_inventoryCount;

        [SerializeField]
        Text m_inventoryText;

        public event Action<BoosterInfo> UseBoosterEvent;

        /// <summary>
        /// Shows the count with an x prefix, e.g. 3 becomes "x3".
        /// </summary>
        public void LoadInventoryCount(int inventoryCount)
        {
            m_inventoryCount = inventoryCount;
            m_inventoryText.text = multiplyString + inventoryCount;
        }

        protected override void OnConfirmClicked()
        {
            if (UseBoosterEvent != null)
            {
                UseBoosterEvent(m_boosterInfo);
            }
            
            base.OnConfirmClicked();
        }
    }
}
