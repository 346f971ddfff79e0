/*
 * The fillAmount setter stores the image's current fill as the start and resets the timer. Update
 * then lerps from start to target each frame until the timer reaches transitionDuration.
 * SetInitialValue sets the timer to the end, so Update does nothing until the next change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	// Drives an Image's fillAmount toward a target; the fill moves there over transitionDuration
	// seconds, or at once through SetInitialValue.
	public class ImageFillMeter : MonoBehaviour
	{
		[SerializeField]
		private Image m_fillImage;
		[SerializeField]
		private float m_transitionDuration = 0.5f;

		private float m_fillAmount;
		private float m_startAmount;
		private float m_transitionTime;

		public float transitionDuration
		{
			get { return m_transitionDuration; }
			set { m_transitionDuration = value; }
		}

		public float fillAmount
		{
			get { return m_fillAmount; }
			set
			{
				value = Mathf.Clamp01(value);
				// With no image or a zero duration there is nothing to animate, so the value is
				// applied at once.
				if (m_fillImage == null || m_transitionDuration <= 0f)
				{
					SetInitialValue(value);
					return;
				}
				// The transition starts from the fill on screen, not from the old target. For
				// example, at 0.3 on the way from 0 to 1, setting 0.5 animates from 0.3 to 0.5
				// with no jump.
				m_startAmount = m_fillImage.fillAmount;
				m_fillAmount = value;
				m_transitionTime = 0f;
			}
		}

		public void SetInitialValue(float value)
		{
			m_fillAmount = Mathf.Clamp01(value);
			m_startAmount = m_fillAmount;
			m_transitionTime = m_transitionDuration;
			if (m_fillImage != null)
			{
				m_fillImage.fillAmount = m_fillAmount;
			}
		}

		private void Update()
		{
			if (m_fillImage == null || m_transitionTime >= m_transitionDuration)
			{
				return;
			}

			m_transitionTime += Time.deltaTime;
			// With a duration of 0.5 s, 0.25 s in gives t = 0.5, halfway between start and target.
			float t = m_transitionDuration > 0f ? Mathf.Clamp01(m_transitionTime / m_transitionDuration) : 1f;
			m_fillImage.fillAmount = Mathf.Lerp(m_startAmount, m_fillAmount, t);
		}
	}
}
