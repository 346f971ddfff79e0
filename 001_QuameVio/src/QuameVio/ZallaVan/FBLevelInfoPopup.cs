/*
 * Adds an invite-friends button to the level info popup and lets callers attach or detach click
 * handlers on it without reaching the Button itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace QuameVio.ZallaVan 
{
    public class FBLevelInfoPopup : LevelInfoPopup 
    {
    	[SerializeField] private Button m_inviteFriendsButton;

		public void AddInviteFriendsButtonClickListener(UnityAction call)
		{
			m_inviteFriendsButton.onClick.AddListener(call);
		}

		public void RemoveInviteFriendsButtonClickListener(UnityAction call)
		{
			m_inviteFriendsButton.onClick.RemoveListener(call);
		}
    }
}
