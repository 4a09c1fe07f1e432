/*
 * Tracks the items in one board cell, allowing at most one item per type. Items are indexed twice:
 * in a flat map by type and in one map per layer, so IsOpen can test a single layer without
 * scanning. AddItem and both RemoveItem overloads keep the two maps in step. The Get... methods
 * choose which item links, falls or rises using a fixed priority of types.
 */
using System;
using System.Collections.Generic;

namespace Bot
{
	public class Cell
	{
		private Dictionary<ItemType, Item> items = new Dictionary<ItemType, Item>();
		private List<Dictionary<ItemType, Item>> layers = new List<Dictionary<ItemType, Item>>();

		/// <summary>
		/// Throws KeyNotFoundException when the cell has no item of that type, so check HasItem
		/// first.
		/// </summary>
		public Item this[ItemType type] => items[type];

		public Cell()
		{
			for (int i = 0; i < Item.LayersCount; i++)
			{
				layers.Add(new Dictionary<ItemType, Item>());
			}
		}

		public void AddItem(Item item)
		{
			// A duplicate type throws before either map is touched, which keeps the two maps
			// consistent.
			if (items.ContainsKey(item.Type))
			{
				throw new InvalidOperationException("Cell already has item of type " + item.Type);
			}
			items.Add(item.Type, item);
			layers[item.Layer].Add(item.Type, item);
		}

		public bool RemoveItem(ItemType type)
		{
			bool result = items.Remove(type);
			// Finds the layer map from the type's layer, so this is harmless even when no item of
			// that type was present.
			layers[Item.GetItemTypeLayer(type)].Remove(type);
			return result;
		}

		public bool RemoveItem(Item item)
		{
			bool result = false;
			// Removes only when the stored item is this exact instance; a different item of the
			// same type is left in place.
			if (items.ContainsKey(item.Type) && items[item.Type] == item)
			{
				result = items.Remove(item.Type);
				layers[item.Layer].Remove(item.Type);
			}
			return result;
		}

		public bool HasItem(ItemType type)
		{
			return items.ContainsKey(type);
		}

		public Item GetLinkableItem()
		{
			// Simple takes priority over Wind, and no other type can link.
			if (items.ContainsKey(ItemType.Simple))
			{
				return items[ItemType.Simple];
			}
			if (items.ContainsKey(ItemType.Wind))
			{
				return items[ItemType.Wind];
			}
			return null;
		}

		public Item GetItemCanFall()
		{
			if (items.ContainsKey(ItemType.Simple))
			{
				return items[ItemType.Simple];
			}
			if (items.ContainsKey(ItemType.Stone))
			{
				return items[ItemType.Stone];
			}
			return null;
		}

		public Item GetItemCanMoveUp()
		{
			if (items.ContainsKey(ItemType.Simple))
			{
				return items[ItemType.Simple];
			}
			if (items.ContainsKey(ItemType.Wind))
			{
				return items[ItemType.Wind];
			}
			if (items.ContainsKey(ItemType.Stone))
			{
				return items[ItemType.Stone];
			}
			return null;
		}

		public bool IsOpen(int layer)
		{
			// A negative layer means "empty on every layer". For example, a cell holding only a
			// Mirror (layer 1) is open for layer 0 but not for -1.
			return (layer >= 0) ? (layers[layer].Count == 0) : (items.Count == 0);
		}

		public void Clear()
		{
			items.Clear();
			for (int i = 0; i < layers.Count; i++)
			{
				layers[i].Clear();
			}
		}
	}
}
