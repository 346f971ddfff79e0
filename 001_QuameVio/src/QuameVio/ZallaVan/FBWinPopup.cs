/*
 * Win popup with an invite-friends button whose click listeners callers add and remove, and
 * share-button toggles that also shift the confirm button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace QuameVio.ZallaVan
{
	public class FBWinPopup : WinPopup
	{
		[SerializeField]
		private Button m_inviteFriendsButton;

		public void AddInviteFriendsButtonClickListener(UnityAction call)
		{
			m_inviteFriendsButton.onClick.AddListener(call);
		}
		public void RemoveInviteFriendsButtonClickListener(UnityAction call)
		{
			m_inviteFriendsButton.onClick.RemoveListener(call);
		}

		public override void HideShareButton()
		{
			shareButton.gameObject.SetActive(false);
			// With share hidden the confirm button moves to x 180; showing share puts it at x 379,
			// both at y -500.
			confirmButton.GetComponent<RectTransform>().localPosition = new Vector3(180, -500, 0);
		}

		public override void ShowShareButton()
		{
			shareButton.gameObject.SetActive(true);
			confirmButton.GetComponent<RectTransform>().localPosition = new Vector3(379, -500, 0);
		}
	}
}
