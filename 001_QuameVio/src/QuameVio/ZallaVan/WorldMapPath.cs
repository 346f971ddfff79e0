/*
 * A map-path spline that Unity pairs with WorldMapPathMoreSettings.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	[RequireComponent(typeof(WorldMapPathMoreSettings))]
	public class WorldMapPath : RageSpline
	{

	}
}
