using System;
using System.Collections.Generic;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// Collection of items and their quantities
	/// </summary>
	/// <typeparam name="T">Item identifier must be hashable</typeparam>
	[Serializable]
	public class Inventory<T>  
	{
		[Newtonsoft.Json.JsonProperty]
		private Dictionary<T, int> items;

		/// <summary>
		/// Counts per item key. Remove drops a key once its count reaches zero or less, so an
		/// absent key reads as 0.
		/// </summary>
		public Inventory()
		{
			items = new Dictionary<T, int>();
		}

		/// <summary>
		/// Adds an item to the inventory
		/// </summary>
		/// <param name="itemType">Type of item to add</param>
		/// <param name="quantity">Quantity of item</param>
		public void Add(T itemType, int quantity = 1)
		{
			if (!items.ContainsKey(itemType))
			{
				items.Add(itemType, 0);
			}
			items[itemType] += quantity;
		}

		/// <summary>
		/// Removes items to the inventory
		/// </summary>
		/// <param name="itemType">Type of item to remove</param>
		/// <param name="quantity">Quantity of item</param>
		public void Remove(T itemType, int quantity = 1)
		{
			if (items.ContainsKey(itemType))
			{
				// Removing more than is held clears the entry and leaves no negative count.
				items[itemType] -= quantity;
				if(items[itemType] <= 0)
					items.Remove(itemType);
			}
		}

		/// <summary>
		/// Removes item from the iventory
		/// </summary>
		/// <param name="itemType">Item to remove</param>
		public void RemoveAll(T itemType)
		{
			if (items.ContainsKey(itemType))
			{
				items.Remove(itemType);
			}
		}

		/// <summary>
		/// Gets the quantity of the specified item
		/// </summary>
		/// <param name="itemType">Item identifier</param>
		/// <returns>Quantity of item or 0 if it doesn't exist within inventory</returns>
		public int GetQuantity(T itemType)
		{
			if (items.ContainsKey(itemType))
			{
				return items[itemType];
			}

			return 0;
		}

		/// <summary>
		/// Gets all items in this inventory
		/// </summary>
		/// <returns>Array of all items in this inventory</returns>
		public T[] GetItems()
		{
			T[] keyList = new T[items.Count];
			items.Keys.CopyTo (keyList, 0);
			return keyList;
		}

		/// <summary>
		/// Clears all items in the inventory
		/// </summary>
		public void Clear()
		{
			// Works from a copy so entries can be removed while the loop runs.
			foreach (KeyValuePair<T, int> kvp in new List<KeyValuePair<T, int>>(items))
			{
				T item = kvp.Key;
				RemoveAll (item);
			}
		}
	}
}
