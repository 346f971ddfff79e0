using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Shows a whole number in the Text on the same object. Setting amount counts the shown number
	/// up (or down) to it over countDuration seconds; SetInitialValue shows a number at once.
	/// </summary>
	public class UITextInteger : MonoBehaviour, IUITextInteger
	{
		[SerializeField]
		private float countDuration = 1f;
		[SerializeField]
		private Text text;

		private int m_amount;
		private float m_shownAmount;
		private float m_countFrom;
		private float m_countTime;

		public int amount
		{
			get { return m_amount; }
			set
			{
				m_amount = value;
				m_countFrom = m_shownAmount;
				m_countTime = 0f;
				if (countDuration <= 0f)
				{
					Show(m_amount);
				}
			}
		}

		public void SetInitialValue(int value)
		{
			m_amount = value;
			m_countFrom = value;
			m_countTime = countDuration;
			Show(value);
		}

		private void Update()
		{
			if (Mathf.Approximately(m_shownAmount, m_amount))
			{
				return;
			}
			// Unscaled: the win popups count up while the shooter has slowed time almost to a stop.
			m_countTime += Time.unscaledDeltaTime;
			float t = countDuration > 0f ? Mathf.Clamp01(m_countTime / countDuration) : 1f;
			Show(Mathf.Lerp(m_countFrom, m_amount, t));
		}

		private void Show(float value)
		{
			m_shownAmount = value;
			if (text == null)
			{
				text = GetComponent<Text>();
			}
			if (text != null)
			{
				text.text = Mathf.RoundToInt(value).ToString();
			}
		}
	}
}
