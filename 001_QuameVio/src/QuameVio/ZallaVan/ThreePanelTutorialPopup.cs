/*
 * Hosts one instantiated content prefab inside a tap-to-close popup, and closes the popup when it
 * is left alone. SetContent destroys any earlier instance before placing the new one under
 * contentAttachment. When the intro ends, a coroutine waits 15 seconds and then taps on the
 * player's behalf. The outro stops that timer, so a popup that is already closing isn't tapped
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class ThreePanelTutorialPopup : TapToClosePopup
    {
        public Transform contentAttachment;

        GameObject content;

        Coroutine autoDismissCoroutine;

        public void SetContent(GameObject contentPrefab)
        {
            if (content)
            {
                Destroy(content);
            }

            content = Instantiate(contentPrefab);
            content.transform.SetParent(contentAttachment);
            content.transform.localPosition = Vector3.zero;
            content.transform.localScale = Vector3.one;
            // Zeroing anchoredPosition as well centres the content on its anchors inside the
            // attachment's rect.
            content.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }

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
            // WaitForSeconds follows Time.timeScale, so this delay stretches or stalls whenever
            // the game's time scale changes.
            yield return new WaitForSeconds(15f);
            if (isOn && interactable && tappable)
            {
                OnTap();
            }
        }

    }
}
