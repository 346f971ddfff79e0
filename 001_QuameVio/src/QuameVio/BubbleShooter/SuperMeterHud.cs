/*
 * Abstract MonoBehaviour exposing a settable colour mask and the meter orb's location Transform.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public abstract class SuperMeterHud:MonoBehaviour
	{
		public abstract BubbleColorMask color{ get; set;}
		public abstract Transform MeterOrbLocationTransform{ get; }
	}
}
