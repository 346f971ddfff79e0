/*
 * Close popup for an about screen: three press handlers each send two analytics events and then
 * raise their own click event for the owner to act on. Listeners are attached on enable and
 * detached on disable, and the intro step fills the build and revision labels from the bundle
 * version.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class AboutPopup : ClosePopup
    {
        [SerializeField]
        PressHandler supportButton;
        [SerializeField]
        PressHandler termsOfServiceButton;
        [SerializeField]
        PressHandler privacyPolicyButton;

        [SerializeField]
        Text buildNumberText;
        [SerializeField]
        Text revisionNumberText;

        /// <summary>
        /// Each event is raised after its analytics calls; the popup itself opens nothing, so the
        /// subscriber decides what the press does.
        /// </summary>
        public event Action SupportClickEvent;
        public event Action TermsOfServiceClickEvent;
        public event Action PrivacyPolicyClickEvent;


        protected override void OnEnable()
        {
            base.OnEnable();

            supportButton.OnPress.AddListener(OnSupportButtonClicked);
            termsOfServiceButton.OnPress.AddListener(OnTermsOfServiceClicked);
            privacyPolicyButton.OnPress.AddListener(OnPrivacyPolicyClicked);
        }


        /// <summary>
        /// Each reference is tested with Unity's object check before removal, which is false for
        /// missing or destroyed objects.
        /// </summary>
        protected override void OnDisable()
        {
            if (supportButton)
            {
                supportButton.OnPress.RemoveListener(OnSupportButtonClicked);
            }

            if (termsOfServiceButton)
            {
                termsOfServiceButton.OnPress.RemoveListener(OnTermsOfServiceClicked);
            }

            if (privacyPolicyButton)
            {
                privacyPolicyButton.OnPress.RemoveListener(OnPrivacyPolicyClicked);
            }

            base.OnDisable();
        }
        /// <summary>
        /// Only a three-part version is split into the labels, e.g. "2.4.17" shows build 2.4 and
        /// revision 17; any other shape leaves both labels as they were.
        /// </summary>
        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            string[] numbersString = CurrentBundleVersion.version.Split('.');

            if (numbersString.Length == 3)
            {
                buildNumberText.text = numbersString[0] + "." + numbersString[1];
                revisionNumberText.text = numbersString[2];
            }
        }
        /// <summary>
        /// The analytics calls run before the event check, so they fire even when nobody
        /// subscribes.
        /// </summary>
        void OnSupportButtonClicked()
        {

            Sony.Analytics.SwrveNamedEvent("AboutSupport_button", null);
            Sony.Analytics.Basic_Event("about_support_btn");
            if (SupportClickEvent != null)
            {
                SupportClickEvent();
            }
        }


        void OnTermsOfServiceClicked()
        {
            Sony.Analytics.SwrveNamedEvent("AboutTerms_button", null);
            Sony.Analytics.Basic_Event("about_terms_btn");

            if (TermsOfServiceClickEvent != null)
            {
                TermsOfServiceClickEvent();
            }
        }


        void OnPrivacyPolicyClicked()
        {
            Sony.Analytics.SwrveNamedEvent("AboutPolicy_button", null);
            Sony.Analytics.Basic_Event("about_policy_btn");
            if (PrivacyPolicyClickEvent != null)
            {
                PrivacyPolicyClickEvent();
            }
        }
    }
}
