using System;
using System.Collections;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.DataCollections
{
	/// <summary>
	/// Sorts in reverse of the items' own CompareTo.
	/// </summary>
	public class DescendingSorter : IComparer
	{
		/// <summary>
		/// Empty default Constructor
		/// </summary>
		private DescendingSorter()
		{
		}
	
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sortKey">The Property Key to sort against</param>
		public DescendingSorter(string sortKey)
		{
			SortKey = sortKey;
		}

		/// <summary>
		/// Property Key to sort against
		/// </summary>
		public string SortKey { get; private set; }

		/// <summary>
		/// Compares the specified objects
		/// </summary>
		/// <param name="a">IComparable A</param>
		/// <param name="b">IComparable B</param>
		/// <returns>int comparasion</returns>
		public int Compare(object a, object b)
		{
			// A null item fails this check too, so the list being sorted must not hold nulls.
			if(!(a is IComparable))
			{
				throw new ArgumentException("Argument is not of type IComparable.","a");
			}
			else if(!(b is IComparable))
			{
				throw new ArgumentException("Argument is not of type IComparable.", "b");
			}

			// The key is written onto the items themselves, so sorting changes them and leaves the
			// last SortKey on each one.
			if (a is IKeyComparable)
			{
				(a as IKeyComparable).CompareKey = SortKey;
			}

			if (b is IKeyComparable)
			{
				(b as IKeyComparable).CompareKey = SortKey;
			}

			// Descending Order
			return (b as IComparable).CompareTo(a);
		}
	}
}
