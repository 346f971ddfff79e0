using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Gives every renderer of the object and its children one sorting order.
	/// </summary>
	public class SortingOrder : MonoBehaviour
	{
		[SerializeField]
		private int m_sortingOrder;

		public int sortingOrder
		{
			get { return m_sortingOrder; }
			set
			{
				m_sortingOrder = value;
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
				childRenderer.sortingOrder = m_sortingOrder;
			}
		}
	}
}
