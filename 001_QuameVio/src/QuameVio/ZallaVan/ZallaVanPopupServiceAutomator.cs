/*
 * Empty behaviour that derives from FullInspector's BaseBehavior and adds no members.
 */
using UnityEngine;
using FullInspector;

namespace QuameVio.ZallaVan
{
	public class ZallaVanPopupServiceAutomator : BaseBehavior {}
}
