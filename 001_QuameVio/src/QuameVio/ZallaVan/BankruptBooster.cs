/*
 * A booster whose only change from the base is that isBankrupt reports true.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class BankruptBooster : BaseBooster
	{
		public override bool isBankrupt
		{
			get
			{
				return true;
			}
		}
	}
}
