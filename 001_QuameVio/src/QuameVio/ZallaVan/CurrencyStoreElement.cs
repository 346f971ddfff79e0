/*
 * Store entry for buying wheel bucks. Each property setter stores its value and writes it to its
 * Text at once. A click raises ClickEvent with this element, so one listener can tell entries
 * apart.
 */
namespace QuameVio.ZallaVan
{
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    // This deals with box that has the ability to buy wheel bucks
    public class CurrencyStoreElement : MonoBehaviour
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private Text wheelBucksAmountUI;
        [SerializeField]
        private Text wheelBucksCostUI;
        [SerializeField]
        private Text currencySymbolText;

        /// <summary>
        /// Backing values, changed only through the setters so that the UI stays in step with them.
        /// </summary>
        private int m_wheelBucksAmount;
        private float m_wheelBucksCost;
        private string m_currencySymbol;

        public event Action<CurrencyStoreElement> ClickEvent;

        public int wheelBucksAmount
        {
            get { return m_wheelBucksAmount; }
            set
            {
                m_wheelBucksAmount = value;
                wheelBucksAmountUI.text = m_wheelBucksAmount.ToString();
            }
        }

        public float wheelBucksCost
        {
            get { return m_wheelBucksCost; }
            set
            {
                m_wheelBucksCost = value;
                wheelBucksCostUI.text = m_wheelBucksCost.ToString();
            }
        }

        public string currencySymbol
        {
            get { return m_currencySymbol; }
            set
            {
                m_currencySymbol = value;
                currencySymbolText.text = m_currencySymbol;
            }
        }

        private void OnEnable()
        {
            button.onClick.AddListener(OnButtonClicked);
        }

        private void OnDisable()
        {
            // Unity null check: the listener is removed only if the button has not already been
            // destroyed.
            if (button)
            {
                button.onClick.RemoveListener(OnButtonClicked);
            }
        }

        private void OnButtonClicked()
        {
            if (ClickEvent != null)
            {
                ClickEvent(this);
            }
        }

        /// <summary>
        /// Runs each setter once with the current backing values, so the Text fields match those
        /// values from the start.
        /// </summary>
        private void Awake()
        {
            wheelBucksAmount = m_wheelBucksAmount;
            wheelBucksCost = m_wheelBucksCost;
            currencySymbol = m_currencySymbol;
        }
    }
}
