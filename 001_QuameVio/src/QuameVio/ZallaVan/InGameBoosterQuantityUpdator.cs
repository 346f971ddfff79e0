/*
 * Keeps a booster counter in step with saved player data by re-reading the tracked quantity on
 * Start and then about every half second, showing the number and switching between two objects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan{
	public class InGameBoosterQuantityUpdator : MonoBehaviour {
		
		[SerializeField] GameObject m_plusGO;
		[SerializeField] GameObject m_nonPlusGO;
		[SerializeField] Text m_quantityText;
		[SerializeField] TrackedBoosterType m_boosterType;

		float m_timer = 0;
		float m_rate = 0.5f;

		void Start(){
			UpdateStatus(); 
			m_timer = 0;
		}

		void Update(){
			m_timer += Time.deltaTime;
			if (m_timer > m_rate) {
				// The timer resets to zero rather than subtracting m_rate, so each refresh lands
				// on the first frame past 0.5 s.
				m_timer = 0;
				UpdateStatus();
			}
		}

		public TrackedBoosterType BoosterType{
			get{return m_boosterType;}
		}

		public void UpdateStatus(){
			int quantity = SaveService.instance.playerData.GetTrackedBoosterQuantity(this.BoosterType);
			m_quantityText.text = quantity.ToString();

			// A quantity of 0 or below shows m_plusGO; any positive count shows m_nonPlusGO.
			if(quantity > 0) {
				m_plusGO.SetActive(false);
				m_nonPlusGO.SetActive(true);
			}else{
				m_plusGO.SetActive(true);
				m_nonPlusGO.SetActive(false);
			}
		}
	}
}
