/*
 * Sets a GameObject's layer and then, recursively, its children's layers. A child that is not
 * activeSelf is skipped together with its whole subtree unless includeInactive is true.
 */
using UnityEngine;

namespace QuameVio
{
	public static class GameObjectExtensions
	{
		public static void SetLayerForChildren(this GameObject gameObject, int layer, bool includeInactive)
		{
			gameObject.layer = layer;
			Transform transform = gameObject.transform;
			for (int i = 0; i < transform.childCount; i++)
			{
				GameObject child = transform.GetChild(i).gameObject;
				if (includeInactive || child.activeSelf)
				{
					child.SetLayerForChildren(layer, includeInactive);
				}
			}
		}
	}
}
