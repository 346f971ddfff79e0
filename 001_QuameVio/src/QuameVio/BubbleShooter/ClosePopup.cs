/*
 * Animated popup that raises CloseEvent from its close button, or from the back button while it is
 * shown, interactable and not transitioning. The click listener is added on enable and removed on
 * disable, so re-enabling doesn't add it twice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	public class ClosePopup : AnimatorPopup
	{
		[SerializeField]
		protected Button closeButton;

		public event Action CloseEvent;

		protected virtual void OnEnable()
		{
			if(closeButton)
			{
				closeButton.onClick.AddListener(OnCloseClicked);
			}
		}

		protected virtual void OnDisable()
		{
			if(closeButton)
			{
				closeButton.onClick.RemoveListener(OnCloseClicked);
			}
		}

		protected virtual void OnCloseClicked()
		{
			if(CloseEvent != null)
			{
				CloseEvent();
			}
		}

		protected override void OnBackButton()
		{
			if(isOn && interactable && !isTransitioningIn && !isTransitioningOut)
			{
				OnCloseClicked();
			}
		}
	}
}
