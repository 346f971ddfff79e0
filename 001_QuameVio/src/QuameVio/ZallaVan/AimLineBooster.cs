/*
 * Activating this booster switches the launcher's aim line mode to infinite; this class never
 * resets it.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	public class AimLineBooster : BaseBooster
	{
		public override void Activate(bool skipAnimation = false)
		{
			bubbleShooter.bubbleShooter.bubbleLauncher.aimLineMode = BubbleLauncher.AimLineMode.infinite;
		}
	}
}
