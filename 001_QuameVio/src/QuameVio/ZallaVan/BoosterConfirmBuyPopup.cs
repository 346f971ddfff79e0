/*
 * Booster confirmation popup that also shows the price and raises BuyBoosterEvent with the loaded
 * booster on confirm.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    public class BoosterConfirmBuyPopup : BoosterConfirmationPopup
    {
        [SerializeField]
        Text m_priceText;

        public event Action<BoosterInfo> BuyBoosterEvent;

        public override void LoadBoosterInfo(BoosterInfo boosterInfo)
        {
            m_priceText.text = boosterInfo.price.ToString();
            base.LoadBoosterInfo(boosterInfo);
        }

        /// <summary>
        /// The buy event fires before the base confirm handling runs.
        /// </summary>
        protected override void OnConfirmClicked()
        {
            if (BuyBoosterEvent != null)
            {
                BuyBoosterEvent(m_boosterInfo);
            }
            
            base.OnConfirmClicked();
        }
    }
}
