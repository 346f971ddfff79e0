/*
 * One booster tile in the store: Init sets image and name from a BoosterInfo, UpdateButtonState
 * shows the owned count or a plus image and locks the tile while the booster is active, and clicks
 * raise an event carrying the stored info.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{    
    public class BoosterStoreElement : MonoBehaviour
    {
        const string multiplyString = "x";
        const string activatedId    = "Booster Store Element - Activated Text";

        [SerializeField]
        Button            m_storeButton;
        [SerializeField]
        Image             m_boosterImage;
        [SerializeField]
        ZallaVanLocalizer      m_boosterName;
        [SerializeField]
        Text              m_inventoryCount;
        [SerializeField]
        Image             m_plusImage;

        BoosterInfo       m_boosterInfo;
        BoosterManager    m_boosterManager;

        public BoosterInfo boosterInfo
        {
            get { return m_boosterInfo; }
        }

        public event Action<BoosterInfo> ClickBoosterStoreButtonEvent;


        /// <summary>
        /// The listener is added on enable and removed on disable, so re-enabling does not add a
        /// second handler.
        /// </summary>
        void OnEnable()
        {
            if (m_storeButton)
            {
                m_storeButton.onClick.AddListener(OnClick);
            }
        }


        void OnDisable()
        {
            if (m_storeButton)
            {
                m_storeButton.onClick.RemoveListener(OnClick);
            }
        }

        /// <summary>
        /// Must run before UpdateButtonState, which restores the name from the stored info.
        /// </summary>
        public void Init(BoosterInfo boosterInfo)
        {
            m_boosterImage.sprite = boosterInfo.boosterImage;
            m_boosterInfo = boosterInfo;
            m_boosterName.id = boosterInfo.nameId;
        }

        public void UpdateButtonState(int inventoryCount, bool isBoosterActivated)
        {
            // A positive count shows e.g. "x3"; zero or a negative count hides the count and shows
            // the plus image.
            if (inventoryCount > 0)
            {
                m_inventoryCount.gameObject.SetActive(true);
                m_plusImage.gameObject.SetActive(false);
                m_inventoryCount.text = multiplyString + inventoryCount.ToString();
            }
            else
            {
                m_plusImage.gameObject.SetActive(true);
                m_inventoryCount.gameObject.SetActive(false);
            }

            // While active, the button is disabled and the name label switches to the activated
            // text id; otherwise the booster name and interactivity come back.
            if (isBoosterActivated)
            {
                m_storeButton.interactable = false;
                m_boosterName.id = activatedId;
            }
            else
            {
                m_boosterName.id = m_boosterInfo.nameId;
                m_storeButton.interactable = true;
            }
        }
        
        void OnClick()
        {
            if (ClickBoosterStoreButtonEvent != null)
            {
                ClickBoosterStoreButtonEvent(m_boosterInfo);
            }
        }
    }
}
