/*
 * Drives one booster slot: a selection toggle when the player owns the booster, and a purchase
 * button when they own none. The owned count is read from the save data and refreshed from Update
 * every m_rate seconds, and again after each toggle change. Selecting with no stock turns into a
 * purchase request instead. After ForceOn, a toggle that is off one frame later raises a request
 * to return the purchase.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuameVio.ZallaVan 
{
    public class BoosterButton : MonoBehaviour 
    {
		public event System.Action<TrackedBoosterType, bool>	BoosterStatusChangeEvent;
		public event System.Action<TrackedBoosterType>			RequestPurchaseEvent;
		public event System.Action<TrackedBoosterType>			RequestReturnPurchaseEvent;
	
		[SerializeField] private Button m_purchaseButton;
        [SerializeField] private Toggle m_selectionButton;
		[SerializeField] private GameObject m_quantityObj;
		[SerializeField] private Text m_quantityText;
		[SerializeField] private TrackedBoosterType m_boosterType;
		[SerializeField] private GameObject m_bkgOn;

		[SerializeField] private Text m_costText;

		/// <summary>
		/// Seconds until the next refresh; UpdateQuantity resets this to m_rate, so the display is
		/// re-read about every 2 s.
		/// </summary>
		private float m_timer = 0f;
		private float m_rate = 2f;
		private bool purchasing = false;

		void Start()
		{
		}

		void Update()
		{
			if(m_timer > 0)
			{
				m_timer -= Time.deltaTime;
			}
			else
			{
				ForceUpdate();
			}
		}

		public void ForceUpdate()
		{
			UpdateQuantity();
			UpdateBkgState();
		}


		public void Reset()
		{
			purchasing = false;
			m_selectionButton.isOn = false;
			ForceUpdate();
		}

		public bool IsOn
		{
			get { return m_selectionButton.isOn; }
		}

		public TrackedBoosterType BoosterType
		{
			get { return m_boosterType; }
		}

		public void ForceOn()
		{
			// Marks the selection as coming from a purchase, which DelayedPurchasingCheck uses to
			// decide on a return request. The handler is called directly so the event is raised
			// even when the toggle was already on and did not fire.
			purchasing = true;
			m_selectionButton.isOn = true;
			OnSelectionStatusChanged(true);


		}

		public void ForceOff()
		{
			m_selectionButton.isOn = false;

		}

		private void OnEnable()
		{
			m_purchaseButton.onClick.AddListener(OnPurchaseButtonClick);
			m_selectionButton.onValueChanged.AddListener(OnSelectionStatusChanged);
		}

		private void OnDisable()
		{
			m_purchaseButton.onClick.RemoveListener(OnPurchaseButtonClick);
			m_selectionButton.onValueChanged.RemoveListener(OnSelectionStatusChanged);
		}

		private void UpdateQuantity()
		{

			m_costText.text = m_boosterType.GetBoosterCost().ToString();

			int quantity = SaveService.instance.playerData.GetTrackedBoosterQuantity(m_boosterType);

			if(quantity < 1)
			{
				m_quantityText.text = "+";
				m_quantityObj.gameObject.SetActive(false);
				m_purchaseButton.gameObject.SetActive(true);
			}
			else
			{
				m_quantityObj.gameObject.SetActive(true);
				m_purchaseButton.gameObject.SetActive(false);

				// While the slot is selected, the count shown leaves out the one about to be used.
				// For example, owning 3 shows 2, and owning 1 hides the counter.
				if(IsOn)
				{
					if(quantity == 1)
					{
						m_quantityObj.gameObject.SetActive(false);
					}

					m_quantityText.text = (quantity - 1).ToString();
				}
				else
				{
					m_quantityText.text = quantity.ToString();
				}
			}
			m_timer = m_rate;
		}

		private void UpdateBkgState()
		{
			if(m_selectionButton.isOn)
			{
				m_bkgOn.SetActive(true);
			}
			else
			{
				m_bkgOn.SetActive(false);
			}
		}

		private void OnPurchaseButtonClick()
		{
			// Only asks for a purchase when none are owned; with stock, a click does nothing.
			if(SaveService.instance.playerData.GetTrackedBoosterQuantity(m_boosterType) < 1)
			{
				if(RequestPurchaseEvent != null)
				{
					RequestPurchaseEvent(m_boosterType);
				}
				else
				{
					LogIt.Jones(this.GetType() + "::OnPurchaseButtonClick() - Button clicked without listener.");
				}
			}
		}

		private void OnSelectionStatusChanged(bool isOn)
		{	
			if(isOn)
			{
				if(SaveService.instance.playerData.GetTrackedBoosterQuantity(m_boosterType) < 1)
				{
					// Setting isOn back to false runs this handler again with false, which raises
					// the status event for the off state before the purchase request goes out.
					m_selectionButton.isOn = false;
					OnPurchaseButtonClick();
					ForceUpdate();

					return;
				}
			}


			// Launch a coroutine, which will wait till the end of the frame, and
			// then check if the toggle actually got turned on...
			// If it's still off after this, it means that the player purchase
			// still didn't succeed, and, we can cancel out
			StartCoroutine(DelayedPurchasingCheck());

			if(BoosterStatusChangeEvent != null)
			{
				BoosterStatusChangeEvent(m_boosterType, isOn);
			}
			else
			{
				LogIt.Jones(this.GetType() + "::OnSelectionStatusChanged() - Button clicked without listener.");
			}

		}


		/// <summary>
		/// Waits one frame so that a purchase flow which turns the toggle on has the chance to do
		/// so; the display is refreshed in every case.
		/// </summary>
		private IEnumerator DelayedPurchasingCheck()
		{
			yield return null;

			if(IsOn == false && purchasing)
			{
				purchasing = false;

				if(RequestReturnPurchaseEvent != null)
				{
					RequestReturnPurchaseEvent(m_boosterType);
				}
			}

			ForceUpdate();
		}
    }
}
