/*
 * Connects the popup's intro animator state to it. Entering the state calls
 * DispatchIntroStartEvent and leaving it calls DispatchIntroEndEvent on the AnimatorPopup on the
 * animator's object, when one exists.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	[SharedBetweenAnimators]
	public class AnimatorPopupIntro : StateMachineBehaviour
	{
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
		{
			AnimatorPopup popup = animator.GetComponent<AnimatorPopup>();
			if(popup)
			{
				popup.DispatchIntroStartEvent();
			}
		}
		
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
		{
			AnimatorPopup popup = animator.GetComponent<AnimatorPopup>();
			if(popup)
			{
				popup.DispatchIntroEndEvent();
			}
		}
	}
}
