using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The HUD's score bar (the IScoreMeter the HUD takes from its score meter object): the fill image
	/// shows the score's share of the top star score; starNFill is the share at which star N is earned.
	/// </summary>
	public class ScoreMeter : MonoBehaviour, IScoreMeter
	{
		[SerializeField]
		private Image m_fillImage;

		private float m_fillAmount;

		public float star1Fill { get; set; }
		public float star2Fill { get; set; }
		public float star3Fill { get; set; }

		public float fillAmount
		{
			get { return m_fillAmount; }
			set
			{
				m_fillAmount = Mathf.Clamp01(value);
				if (m_fillImage != null)
				{
					m_fillImage.fillAmount = m_fillAmount;
				}
			}
		}
	}
}
