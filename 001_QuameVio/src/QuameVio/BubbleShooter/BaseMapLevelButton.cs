using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	// A level node on a map: its level number, lock, earned stars, and a click that reports the button
	// while it is unlocked. Init hooks the Button up; calling it again does not add a second listener.
	[RequireComponent(typeof(Button))]
	public class BaseMapLevelButton : MonoBehaviour, IMapLevelButton
	{
		[SerializeField]
		private int m_levelIndex;
		[SerializeField]
		protected Text levelLabel;
		// One object per star, shown for the stars earned.
		[SerializeField]
		protected GameObject[] stars;

		private bool m_locked;
		private int m_starCount;

		public event Action<IMapLevelButton> ClickEvent;

		public int levelIndex
		{
			get { return m_levelIndex; }
			set
			{
				m_levelIndex = value;
				UpdateLevelLabel();
			}
		}

		public virtual bool locked
		{
			get { return m_locked; }
			set { m_locked = value; }
		}

		public virtual int starCount
		{
			get { return m_starCount; }
			set
			{
				m_starCount = value;
				if (stars != null)
				{
					for (int i = 0; i < stars.Length; i++)
					{
						if (stars[i] != null)
						{
							stars[i].SetActive(i < m_starCount);
						}
					}
				}
			}
		}

		public virtual void Init()
		{
			Button button = GetComponent<Button>();
			if (button != null)
			{
				button.onClick.RemoveListener(OnClick);
				button.onClick.AddListener(OnClick);
			}
			UpdateLevelLabel();
		}

		protected virtual void OnClick()
		{
			if (!locked && ClickEvent != null)
			{
				ClickEvent(this);
			}
		}

		private void UpdateLevelLabel()
		{
			if (levelLabel != null)
			{
				levelLabel.text = (m_levelIndex + 1).ToString();
			}
		}
	}
}
