/*
 * A popup that reports clicks on its serialized buttons by array index. OnEnable adds one listener
 * per non-null button, OnDisable removes those same delegates, and ButtonClickedEvent carries the
 * index.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	public class MultiButtonPopup : AnimatorPopup
	{
		[SerializeField]
		protected Button[] m_buttons = new Button[0];

		public event Action<int> ButtonClickedEvent;

		/// <summary>
		/// Kept so that OnDisable can remove the exact delegates that were added, since a new
		/// lambda would not match them.
		/// </summary>
		private UnityAction[] m_buttonListeners;

		protected virtual void OnEnable()
		{
			m_buttonListeners = new UnityAction[m_buttons.Length];
			for(int i = 0; i < m_buttons.Length; i++)
			{
				if(m_buttons[i] == null)
				{
					continue;
				}
				// A copy per iteration; the for-loop variable is shared, so capturing i would give
				// every button the last index.
				int index = i;
				m_buttonListeners[i] = () => OnButtonClicked(index);
				m_buttons[i].onClick.AddListener(m_buttonListeners[i]);
			}
		}

		protected virtual void OnDisable()
		{
			if(m_buttonListeners == null)
			{
				return;
			}
			for(int i = 0; i < m_buttons.Length && i < m_buttonListeners.Length; i++)
			{
				if(m_buttons[i] != null && m_buttonListeners[i] != null)
				{
					m_buttons[i].onClick.RemoveListener(m_buttonListeners[i]);
				}
			}
			m_buttonListeners = null;
		}

		protected virtual void OnButtonClicked(int index)
		{
			if(ButtonClickedEvent != null)
			{
				ButtonClickedEvent(index);
			}
		}
	}
}
