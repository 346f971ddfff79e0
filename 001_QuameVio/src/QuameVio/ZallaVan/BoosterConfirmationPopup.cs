/*
 * Base confirm-cancel popup for boosters: LoadBoosterInfo fills the image and the localized name
 * and description, and keeps the info for the confirm events of subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class BoosterConfirmationPopup : ConfirmCancelPopup
    {
        // consideration: binding, data only has to be changed internally once
        [SerializeField]
        ZallaVanLocalizer m_headerText;
        [SerializeField]
        ZallaVanLocalizer m_descriptionText;
        [SerializeField]
        Image m_boosterImage;

        /// <summary>
        /// Set by LoadBoosterInfo; subclasses pass it to their events, so loading must come before
        /// confirming.
        /// </summary>
        protected BoosterInfo m_boosterInfo;

        public virtual void LoadBoosterInfo(BoosterInfo boosterInfo)
        {
            m_boosterInfo = boosterInfo;
            m_boosterImage.sprite = boosterInfo.boosterImage;
            m_descriptionText.id = boosterInfo.descriptionId;
            m_headerText.id = boosterInfo.nameId;
        }
    }
}
