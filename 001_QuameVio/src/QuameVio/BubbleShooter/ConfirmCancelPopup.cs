/*
 * Confirm popup with a third button, cancel, that raises CancelEvent. Each override calls its base
 * first, so the close and confirm buttons stay wired.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	public class ConfirmCancelPopup : ConfirmPopup
	{
		[SerializeField]
		protected Button cancelButton;

		public event Action CancelEvent;

		protected override void OnEnable()
		{
			base.OnEnable();
			if(cancelButton)
			{
				cancelButton.onClick.AddListener(OnCancelClicked);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if(cancelButton)
			{
				cancelButton.onClick.RemoveListener(OnCancelClicked);
			}
		}

		protected virtual void OnCancelClicked()
		{
			if(CancelEvent != null)
			{
				CancelEvent();
			}
		}

		protected override void OnBackButton()
		{
			// Here the back button cancels instead of closing, under the same shown, interactable
			// and not-transitioning check.
			if(isOn && interactable && !isTransitioningIn && !isTransitioningOut)
			{
				OnCancelClicked();
			}
		}
	}
}
