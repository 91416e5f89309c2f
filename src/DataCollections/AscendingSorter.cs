using System;
using System.Collections;

namespace Velviza.Frs.Database.DataCollections
{
	///<summary>
	/// This class defines an ascending input to the Sort method of the .NET list.
	///</summary>
	public class AscendingSorter : IComparer
	{
		/// <summary>
		/// Hide the parameterless constructor
		/// </summary>
		private AscendingSorter()
		{
		}

		/// <summary>
		/// Create an <see cref="AscendingSorter"/> object for the list Sort method to use.
		/// </summary>
		/// <param name="sortKey">The string defining which property to sort on.</param>
		public AscendingSorter(string sortKey)
		{
			SortKey = sortKey;
		}

		/// <summary>
		/// The name of the property to sort on.
		/// </summary>
		/// <remarks>This string will be passed to the class being compared (via the IKeyComparable interface) which
		/// will base its sorting decision on the property with this name.
		/// </remarks>
		public string SortKey { get; private set; }

		/// <summary>
		/// Compares values <paramref name="a"/> and <paramref name="b"/> and returns a value determining
		/// which is greater. Objects implementing <i>IKeyComparable</i> are given the sort key first.
		/// </summary>
		/// <param name="a">An IComparable object to compare.</param>
		/// <param name="b">An IComparable object to compare.</param>
		/// <returns>Value that defines the objects' ordering.</returns>
		/// <exception cref="T:System.ArgumentException">Thrown if either object does not implement IComparable.</exception>
		public int Compare(Object a, Object b)
		{
			// Both arguments are checked before any sort key is assigned, so a failed call leaves
			// neither object changed.
			if (!(a is IComparable))
				throw new ArgumentException("Argument is not of type IComparable.", "a");
			if (!(b is IComparable))
				throw new ArgumentException("Argument is not of type IComparable.", "b");

			// The key is written onto the objects on every call because they carry it as state.
			// After a sort, each element keeps this sorter's key.
			if (a is IKeyComparable)
				((IKeyComparable)a).CompareKey = SortKey;
			if (b is IKeyComparable)
				((IKeyComparable)b).CompareKey = SortKey;

			// The result is passed through unchanged, which gives ascending order; a descending
			// comparer would negate it.
			return ((IComparable)a).CompareTo(b);
		}
	}
}
