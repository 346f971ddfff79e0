/*
 * A list that raises Changed with the affected index on indexer writes and Add. These members hide
 * the List ones rather than override them, so calls through List<T> and other mutators raise
 * nothing.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	[Serializable]
	public class ObservedList<T> : List<T>
	{
		public event Action<int> Changed;

		public new T this[int index]
		{
			get { return base[index]; }
			set
			{
				base[index] = value;
				RaiseChanged(index);
			}
		}

		public new void Add(T item)
		{
			base.Add(item);
			RaiseChanged(Count - 1);
		}

		private void RaiseChanged(int index)
		{
			if (Changed != null)
			{
				Changed(index);
			}
		}
	}
}
