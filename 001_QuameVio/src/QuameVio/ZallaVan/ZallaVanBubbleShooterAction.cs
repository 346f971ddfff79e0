/*
 * PlayMaker actions for the bubble shooter: a base class views the inherited shooter as
 * IZallaVanBubbleShooter, and a listener action checks every update whether the intro spin is
 * done, then fires its event or finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	public class ZallaVanBubbleShooterAction : BubbleShooterAction 
	{

		public ZallaVanBubbleShooterAction () : base()
		{
			
		}

		protected IZallaVanBubbleShooter zallavanBubbleShooter
		{
			get
			{
				// Yields null when the shooter does not implement IZallaVanBubbleShooter, so subclasses
				// need a zallavanBubbleShooter-capable shooter.
				return bubbleShooter as IZallaVanBubbleShooter;
			}
		}
	}

	[ActionCategory("Segmented Bubble Shooter")]
	public class ZallaVanBubbleShooterListenToStartIntroEvent : ZallaVanBubbleShooterAction
	{
		public FsmEvent finishEvent;

		public override void OnUpdate()
		{
			base.OnUpdate();
			// This is checked on each update until it becomes true.
			if (zallavanBubbleShooter.isIntroSpinDone)
			{
				// If no event is assigned, the action simply finishes instead.
				if(finishEvent != null)
				{
					Fsm.Event(finishEvent);
				}
				else
				{
					Finish();
				}
			}
		}
	}
}
