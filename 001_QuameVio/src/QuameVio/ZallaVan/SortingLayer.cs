using UnityEngine;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// Puts the renderers of the object and its children on sortingLayerName: once when it starts,
	/// and every frame while executeOnUpdate is set.
	/// </summary>
	public class SortingLayer : MonoBehaviour
	{
		public string sortingLayerName = "Default";
		public bool executeOnUpdate;

		private void Start()
		{
			Apply();
		}

		private void Update()
		{
			if (executeOnUpdate)
			{
				Apply();
			}
		}

		private void Apply()
		{
			foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>(true))
			{
				childRenderer.sortingLayerName = sortingLayerName;
			}
		}
	}
}
