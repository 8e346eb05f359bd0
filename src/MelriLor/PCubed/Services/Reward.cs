/*
 * Reads and writes reward data trees. A reward holds a list of items, each with a numeric type, a
 * quantity and string data, plus optional leaderboard rank bounds, a partition and a guid.
 * CreateFromDataTree builds the items through AddItem and Item.CreateFromDataTree, and ToDataTree
 * writes the same shape back, except for the guid.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Reward. This is a class that represents an abstract reward.
	/// A reward can have one or more items attached to it.
	/// </summary>
	public class Reward
	{
		public class Item
		{
			public long 	Type;
			public long 	Quantity;
			public String	Data;
			
			public Item()
			{	
			}

			#region PublicMethods
			public static Item CreateFromDataTree(IDictionary<String, Object> dataTree)
			{
				Item i = new Item();

				dataTree.TryGetTypedValue<long>("type", out i.Type);
				// The tree key amount fills Quantity, and ToDataTree writes it back under the same
				// key.
				dataTree.TryGetTypedValue<long>("amount", out i.Quantity);
				dataTree.TryGetTypedValue<String>("data", out i.Data);

				return (i);
			}

			public Dictionary<String, Object> ToDataTree()
			{
				Dictionary<String, Object> data = new Dictionary<string, object>();
				data.Add("type", Type);
				data.Add("amount", Quantity);
				// Data is written even when it is null.
				data.Add("data", Data);
				return (data);
			}
			#endregion
		}

		public static Reward CreateFromDataTree(IDictionary<String, Object> dataTree)
		{
			// A null tree gives a null reward rather than an empty one.
			if (dataTree != null)
			{
				Reward r = new Reward();

				IList<Object> items;
				if (dataTree.TryGetTypedValue<IList<Object>>("items", out items))
				{
					for (int i = 0; i < items.Count; ++i)
					{
						// Entries that are not dictionaries are skipped without error.
						IDictionary<String, Object> itemData = items[i] as IDictionary<String, Object>;
						if (itemData != null)
						{
							r.AddItem(itemData);
						}
					}
				}

				// Rank bounds and partition stay null when their keys are absent, and ToDataTree
				// relies on that to leave them out.
				int minRank;
				if (dataTree.TryGetTypedValue<int>("lb_min_rank", out minRank))
				{
					r.MinRank = minRank;
				}
				int maxRank;
				if (dataTree.TryGetTypedValue<int>("lb_max_rank", out maxRank))
				{
					r.MaxRank = maxRank;
				}
				int partition;
				if (dataTree.TryGetTypedValue<int>("lb_partition", out partition))
				{
					r.Partition = partition;
				}

				String guid;
				if (dataTree.TryGetTypedValue<String>("guid", out guid))
				{
					r.GUID = guid;					
				}

				return (r);
			}

			return (null);
		}

		private List<Item> m_items = new List<Item>();

		/// <summary>
		/// Returns the live list, so changes made by callers alter this reward.
		/// </summary>
		public List<Item> Items { get { return (m_items); } }
		public int? MinRank { get; private set; }
		public int? MaxRank { get; private set; }
		public int? Partition { get; private set; }
		public String GUID { get; private set; }		

		public Reward()
		{
		}

		#region PublicMethods

		public void AddItem(IDictionary<String, Object> dataTree)
		{
			m_items.Add(Item.CreateFromDataTree(dataTree));
		}

		public Dictionary<String, Object> ToDataTree()
		{
			// No guid key is written, so reading this tree back through CreateFromDataTree leaves
			// GUID null.
			Dictionary<String, Object> data = new Dictionary<string, object>();
			if (MinRank != null)
			{
				data["lb_min_rank"] = MinRank;
			}
			if (MaxRank != null)
			{
				data["lb_max_rank"] = MaxRank;
			}
			if (Partition != null)
			{
				data["lb_partition"] = Partition;
			}
			// The items key is always present, holding an empty list when the reward has no items.
			data["items"] = Items.ConvertAll<Dictionary<String, Object>>((i) => { return i.ToDataTree(); });
			return (data);
		}
		#endregion
	}
}
