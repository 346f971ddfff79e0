/*
 * Inspector references that TutorialLevel5 fills with queue sprites and a count, then animates and
 * hides.
 */
using UnityEngine;
using UnityEngine.UI;

public class FakeBubbleLauncherFTUE : MonoBehaviour
{
	public Text counterText;

	public Button blockerButton;

	public Image firstBubble;

	public Image secondBubble;

	public GameObject arrowObject;

	public GameObject swapAnimationObject;

	public Animator swapAnimator;
}
