using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Puts every renderer of the object and its children on one sorting layer.
	/// </summary>
	public class SetSortingLayer : MonoBehaviour
	{
		[SerializeField]
		private string m_sortingLayer = "Default";

		public string sortingLayer
		{
			get { return m_sortingLayer; }
			set
			{
				m_sortingLayer = value;
				Apply();
			}
		}

		private void Awake()
		{
			Apply();
		}

		private void Apply()
		{
			foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>(true))
			{
				childRenderer.sortingLayerName = m_sortingLayer;
			}
		}
	}
}
