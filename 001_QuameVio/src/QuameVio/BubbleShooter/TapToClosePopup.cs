/*
 * A popup that also closes when the primary mouse button is released anywhere, through
 * OnCloseClicked, but only while it is on, interactable, tappable and not transitioning.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public class TapToClosePopup : ClosePopup
	{
		[SerializeField]
		protected bool m_tappable = true;

		public bool tappable
		{
			get { return m_tappable; }
			set { m_tappable = value; }
		}

		protected override void Update()
		{
			base.Update();

			if(isOn && interactable && tappable && !isTransitioningIn && !isTransitioningOut && Input.GetMouseButtonUp(0))
			{
				OnTap();
			}
		}

		protected virtual void OnTap()
		{
			OnCloseClicked();
		}
	}
}
