using UnityEngine;
using HutongGames.PlayMaker;

namespace QuameVio.BubbleShooter
{
	// <summary>
	// Base Bubble Shooter Play Maker Action Class
	// </summary>
	public class BubbleShooterAction : FsmStateAction
	{
		// FSM Variables
		protected BubbleShooter bubbleShooter;

		#region FsmStateAction
		public override void Awake()
		{
			base.Awake();

			// Needs a BubbleShooter component on the same GameObject as the FSM.
			bubbleShooter = Owner.GetComponent<BubbleShooter>();
		}
		#endregion
	}

	// <summary>
	// Bubble Shooter Play Maker Action which will drop all of the bubbles
	// </summary>
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterDropAllBubbles : BubbleShooterAction
	{
		#region FsmStateAction
		public override void OnEnter()
		{
			base.OnEnter();

			// Drops every bubble not already popped, dropped or scheduled to pop, then finishes
			// the state in the same frame.
			bubbleShooter.DropAllBubbles();

			Finish();
		}
		#endregion
	}
}
