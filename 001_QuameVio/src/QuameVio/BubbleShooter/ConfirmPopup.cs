/*
 * Close popup with a confirm button that raises ConfirmEvent. Each override calls its base first,
 * so the close button keeps its listener, and the back button still closes rather than confirms.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
	public class ConfirmPopup : ClosePopup
	{
		[SerializeField]
		protected Button confirmButton;

		public event Action ConfirmEvent;

		protected override void OnEnable()
		{
			base.OnEnable();
			if(confirmButton)
			{
				confirmButton.onClick.AddListener(OnConfirmClicked);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if(confirmButton)
			{
				confirmButton.onClick.RemoveListener(OnConfirmClicked);
			}
		}

		protected virtual void OnConfirmClicked()
		{
			if(ConfirmEvent != null)
			{
				ConfirmEvent();
			}
		}
	}
}
