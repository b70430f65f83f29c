/*
 * Keeps each value in two places: a dictionary by key and a list in insertion order. Callers can
 * then look a value up by key or walk the values by position.
 */
using System.Collections.Generic;

namespace NortaRix.Office
{
	/// <summary>
	/// 表按Key取值，又可以按索引取值
	/// </summary>
	/// <typeparam name="K"></typeparam>
	/// <typeparam name="V"></typeparam>
	public class DictonaryList<K, V>
	{
		private Dictionary<K, V> dict = new Dictionary<K, V>();

		private List<V> list = new List<V>();

		public void Add(K k, V v)
		{
			// Dictionary.Add throws on a duplicate key before the list is touched, so the two
			// collections stay the same size.
			dict.Add(k, v);
			list.Add(v);
		}

		public void Remove(K k)
		{
			if (dict.ContainsKey(k))
			{
				V item = dict[k];
				dict.Remove(k);
				// List.Remove drops the first equal value. If one value was stored under two keys,
				// the earliest copy in the list is the one removed.
				list.Remove(item);
			}
		}

		public V GetByKey(K k)
		{
            if (dict.ContainsKey(k))
            {
                return dict[k];
            }
            else
            {
				// A missing key yields default(V), which is null for reference types, instead of
				// throwing.
				return default(V);
			}
		}

		public List<V> List
		{
			get
			{
				// This returns the live internal list, and changes made through it do not reach
				// the dictionary.
				return list;
			}
		}
	}
}
