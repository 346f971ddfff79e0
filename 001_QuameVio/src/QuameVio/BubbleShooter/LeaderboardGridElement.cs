using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	// One row of a friends leaderboard: place, name, score and profile picture, and the id of the
	// user it shows.
	public class LeaderboardGridElement : MonoBehaviour
	{
		[SerializeField]
		private Text m_placeLabel;
		[SerializeField]
		private Text m_userNameLabel;
		[SerializeField]
		private Text m_scoreLabel;
		[SerializeField]
		private RawImage m_profileImage;

		public string userId;

		private string m_userName = string.Empty;
		private int m_score;
		private int m_place;

		public string userName
		{
			get { return m_userName; }
			set
			{
				m_userName = value ?? string.Empty;
				if (m_userNameLabel != null)
				{
					m_userNameLabel.text = m_userName;
				}
			}
		}

		public int score
		{
			get { return m_score; }
			set
			{
				m_score = value;
				if (m_scoreLabel != null)
				{
					m_scoreLabel.text = Utils.MiscUtils.AddCommasToNumber(m_score);
				}
			}
		}

		public int place
		{
			get { return m_place; }
			set
			{
				m_place = value;
				if (m_placeLabel != null)
				{
					m_placeLabel.text = m_place.ToString();
				}
			}
		}

		// A null picture hides the image until one arrives.
		public void SetImage(Texture2D picture)
		{
			if (m_profileImage != null)
			{
				m_profileImage.texture = picture;
				m_profileImage.enabled = picture != null;
			}
		}
	}
}
