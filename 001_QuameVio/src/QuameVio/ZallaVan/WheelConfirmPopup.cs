/*
 * Closes a tap-to-close popup by tapping it automatically AUTO_DISMISS_TIME seconds after its
 * intro ends. The wait uses CoroutineUtil.WaitForRealSeconds. The tap is skipped if the outro has
 * begun or the popup is no longer on, interactable and tappable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    public class WheelConfirmPopup : BubbleShooter.TapToClosePopup
    {
        const float AUTO_DISMISS_TIME = 15;

        Coroutine autoDismissCoroutine;

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();
            autoDismissCoroutine = StartCoroutine(AutoDismiss());
        }

        protected override void OnOutroStart()
        {
            if (autoDismissCoroutine != null)
            {
                StopCoroutine(autoDismissCoroutine);
            }
            base.OnOutroStart();
        }

        IEnumerator AutoDismiss()
        {
            yield return CoroutineUtil.WaitForRealSeconds(AUTO_DISMISS_TIME);
            if (isOn && interactable && tappable)
            {
                OnTap();
            }
        }

    }
}
