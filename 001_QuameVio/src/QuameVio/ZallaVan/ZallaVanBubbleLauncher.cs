/*
 * Bubble launcher that makes each shot wait for the character's throw. Init subscribes to the
 * character's FireEvent. Before each shot the bubble is held in the character's hand until that
 * event arrives, and then the launcher's normal shooting continues.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {
    public class ZallaVanBubbleLauncher : BubbleLauncher {
        [SerializeField]
        private VannaShooter vannaShooter;

        private bool didFire;

        /// <summary>
        /// didFire is reset here so a Fire event raised before this launcher was set up does not
        /// count.
        /// </summary>
        public override void Init(Board board, BubbleQueue bubbleQueue) {
            base.Init(board, bubbleQueue);
            vannaShooter.FireEvent += OnVannaFireEvent;
            didFire = false;
        }

        public void SetBubbleAimLineForBubble(int bubbleId) {
            (aimLine as ZallaVanAimline).SetImpactAimLineForSuper(bubbleId);
        }

        private void OnVannaFireEvent() {
            didFire = true;
        }

        void OnDestroy() {
            vannaShooter.FireEvent -= OnVannaFireEvent;
        }

        /// <summary>
        /// Clearing didFire first means only a Fire event during this throw releases the bubble.
        /// </summary>
        protected override IEnumerator PreBubbleShootingSequence(IBubble bubble) {
            didFire = false;

            yield return null;

            Transform previousParent = bubble.gameObject.transform.parent;
            // Parenting to the hand bone with zero local position keeps the bubble in the hand as
            // it animates.
            bubble.gameObject.transform.SetParent(vannaShooter.vannasHand);
            bubble.gameObject.transform.localPosition = Vector3.zero;

            while (!didFire) {
                yield return null;
                
            }

            // SetParent keeps world position by default, so the bubble leaves from where the hand
            // let go. Only its scale and rotation are reset.
            bubble.gameObject.transform.SetParent(previousParent);
            bubble.gameObject.transform.localScale = Vector3.one;
            bubble.gameObject.transform.localRotation = Quaternion.identity;
        }
    }
}
