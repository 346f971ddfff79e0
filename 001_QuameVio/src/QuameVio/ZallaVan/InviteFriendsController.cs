/*
 * Starts a friend invite through an ISocialService and reports progress through events. With no
 * connection, it raises NoConnectionEvent and stops. When logged in, it records the location,
 * raises StartInviteFriendsEvent, sends the invite and analytics, and the service's callback
 * raises InviteFriendsCompleteEvent. Otherwise it opens the Facebook popup to log in. Init must be
 * called first, because isLoggedIn and InviteFriends use the service without a null check.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class InviteFriendsController : MonoBehaviour
    {
        public event Action NoConnectionEvent;
        public event Action StartInviteFriendsEvent;
        public event Action<bool> InviteFriendsCompleteEvent;
        
        protected ISocialService m_socialService;

        public bool isLoggedIn
        {
            get
            {
                return m_socialService.isLoggedIn;
            }
        }
        
        private string location;

        public void Init(ISocialService socialService)
        {
            m_socialService = socialService;
        }

        public virtual void InviteFriends(string location)
        {
            if (!InternetChecker.hasConnection)
            {
                if (NoConnectionEvent != null)
                {
                    NoConnectionEvent();
                }
                return;
            }
            if (m_socialService.isLoggedIn)
            {
                // Stored so that OnInviteFriendsLoginResult can retry the invite for the same
                // location after a login.
                this.location = location;
                RaiseStartInviteFriendsEvent();
                m_socialService.InviteFriends(location, OnInviteFriendsResult);

                // Analytics fire as soon as the request is sent, before its result is known.
                Sony.Analytics.SwrveNamedEvent("fb_btn_invite", null);
                Sony.Analytics.Basic_Event("fb_btn_invite");
            }
            else
            {
                FacebookPopup.currentLocation = "inviteFriends";
                FacebookPopup.OnFacebookButtonClicked();
            }
        }

        private void OnInviteFriendsLoginResult(bool success)
        {
            if (success)
            {
                m_socialService.InviteFriends(location, OnInviteFriendsResult);
            }
            else
            {
                // A failed login still raises the completion event, with false, so listeners get
                // an outcome.
                RaiseInviteFriendsCompleteEvent(false);
            }
        }

        private void OnInviteFriendsResult(bool success)
        {
            RaiseInviteFriendsCompleteEvent(success);
        }

        private void RaiseStartInviteFriendsEvent()
        {
            if (StartInviteFriendsEvent != null)
            {
                StartInviteFriendsEvent();
            }
        }

        private void RaiseInviteFriendsCompleteEvent(bool success)
        {
            if (InviteFriendsCompleteEvent != null)
            {
                InviteFriendsCompleteEvent(success);
            }
        }
    }
}
