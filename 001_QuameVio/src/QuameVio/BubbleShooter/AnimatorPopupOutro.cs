/*
 * Connects the popup's outro animator state to it. Entering the state calls
 * DispatchOutroStartEvent and leaving it calls DispatchOutroEndEvent on the AnimatorPopup on the
 * animator's object, when one exists.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	[SharedBetweenAnimators]
	public class AnimatorPopupOutro : StateMachineBehaviour
	{
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
		{
			AnimatorPopup popup = animator.GetComponent<AnimatorPopup>();
			if(popup)
			{
				popup.DispatchOutroStartEvent();
			}
		}
		
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
		{
			AnimatorPopup popup = animator.GetComponent<AnimatorPopup>();
			if(popup)
			{
				popup.DispatchOutroEndEvent();
			}
		}
	}
}
