/*
 * Describes one board item: its type, a colour index and a symbol index where -1 means none, and a
 * layer taken from a static type-to-layer table. Cell files each item under its Layer, so
 * LayersCount must exceed every layer in the table.
 */
using System;
using System.Collections.Generic;

namespace Bot
{
	public class Item
	{
		public const int SimpleItemLayer = 0;

		private static Dictionary<ItemType, int> s_layers;

		public static readonly int LayersCount;

		public ItemType Type
		{
			get;
			private set;
		}

		public int Color
		{
			get;
			set;
		}

		public int Symbol
		{
			get;
			set;
		}

		public bool HasColor => Color != -1;

		public bool HasSymbol => Symbol != -1;

		public int Layer
		{
			get
			{
				// GetItemTypeLayer throws KeyNotFoundException for a type that is not in the
				// table.
				return GetItemTypeLayer(Type);
			}
		}

		public Item(ItemType type, int color = -1, int symbol = -1)
		{
			Color = color;
			Symbol = symbol;
			Type = type;
		}

		static Item()
		{
			Dictionary<ItemType, int> dictionary = new Dictionary<ItemType, int>();
			dictionary.Add(ItemType.Simple, 0);
			dictionary.Add(ItemType.Wind, 0);
			dictionary.Add(ItemType.Pipe, 0);
			dictionary.Add(ItemType.Stone, 0);
			dictionary.Add(ItemType.Mirror, 1);
			dictionary.Add(ItemType.Empty, 0);
			s_layers = dictionary;
			LayersCount = 2;
		}

		public static int GetItemTypeLayer(ItemType type)
		{
			return s_layers[type];
		}

		public void RemoveColor()
		{
			Color = -1;
		}

		public void RemoveSymbol()
		{
			Symbol = -1;
		}
	}
}
