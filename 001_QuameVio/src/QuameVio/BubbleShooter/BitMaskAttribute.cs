using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Marks a field of a [Flags] enum so the inspector edits it as a mask of propType's values.
	/// </summary>
	public class BitMaskAttribute : PropertyAttribute
	{
		public Type propType;

		public BitMaskAttribute(Type propType)
		{
			this.propType = propType;
		}
	}
}
