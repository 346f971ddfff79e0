/*
 * Adds the shared tutorial arrow to the basic speech bubble: opening re-parents the arrow under
 * one of the Tutorial's anchors, places and rotates it, then turns it on; closing turns it off.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan{
	public class SpeechBubbleWithArrowTutorial : BasicSpeechBubbleTutorial {

		public Anchor anchor;
		public Vector2 localAnchorPosition;
		public float rotation;

		protected override void OpenTutorialBubble() {
			base.OpenTutorialBubble();

			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform> ();
			if (anchor == Anchor.center) {
				arrow.SetParent (tutorial.centerAnchor);
			} else if (anchor == Anchor.left) {
				arrow.SetParent (tutorial.leftAnchor);
			} else if (anchor == Anchor.right) {
				arrow.SetParent (tutorial.rightAnchor);
			} else if (anchor == Anchor.bottom) {
				arrow.SetParent (tutorial.bottomAnchor);
			} else {
				arrow.SetParent (tutorial.topAnchor);
			}
			// Set after re-parenting, so the position is relative to the chosen anchor; rotation
			// is in degrees about z.
			arrow.anchoredPosition = localAnchorPosition;
			arrow.localRotation = Quaternion.Euler(0, 0, rotation);
			tutorial.tutorialArrow.isOn = true;
		}

		protected override void CloseTutorialBubble() {
			base.CloseTutorialBubble();
			tutorial.tutorialArrow.isOn = false;
		}
		
	}
}
