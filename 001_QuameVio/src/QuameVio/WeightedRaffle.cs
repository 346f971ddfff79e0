/*
 * Picks an item at random with a chance proportional to its weight, and can remove the winner so
 * that later rolls draw without replacement. Items and weights live in parallel lists that every
 * change keeps the same length.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio
{
	public class WeightedRaffle<T>
	{
		private readonly List<T> m_items = new List<T>();
		private readonly List<float> m_weights = new List<float>();

		public int Count
		{
			get { return m_items.Count; }
		}

		public void Add(T item, float weight)
		{
			m_items.Add(item);
			// A negative weight is stored as 0, so that entry can only win when every weight is
			// zero.
			m_weights.Add(Mathf.Max(0f, weight));
		}

		public T Roll(bool removeWinner = false)
		{
			if (m_items.Count == 0)
			{
				return default(T);
			}

			float total = 0f;
			for (int i = 0; i < m_weights.Count; i++)
			{
				total += m_weights[i];
			}

			// With no positive weight every entry has the same chance.
			int winner = m_items.Count - 1;
			if (total <= 0f)
			{
				// Random.value can be exactly 1, and Min keeps the index inside the list.
				winner = Mathf.Min((int)(Random.value * m_items.Count), m_items.Count - 1);
			}
			else
			{
				// With weights 1, 0 and 3 the total is 4. A ticket of 2.5 fails entry 0 and drops
				// to 1.5, passes over the zero weight, and then wins entry 2. A ticket equal to
				// total runs past every entry.
				float ticket = Random.value * total;
				for (int i = 0; i < m_weights.Count; i++)
				{
					if (m_weights[i] > 0f && ticket < m_weights[i])
					{
						winner = i;
						break;
					}
					ticket -= m_weights[i];
				}
				// Rounding can leave the ticket past the last entry; the last weighted one wins.
				while (m_weights[winner] <= 0f)
				{
					// This loop always stops at a valid index, because total > 0 means at least
					// one weight is positive.
					winner--;
				}
			}

			T item = m_items[winner];
			if (removeWinner)
			{
				m_items.RemoveAt(winner);
				m_weights.RemoveAt(winner);
			}
			return item;
		}
	}
}
