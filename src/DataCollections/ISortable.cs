namespace Velviza.Frs.Database.DataCollections
{
    /// <summary>
    /// Internal, so only types in this assembly can see or implement it. SortColumn has no setter
    /// here.
    /// </summary>
    internal interface ISortable
    {
        /// <summary>
        /// Gets the sort column.
        /// </summary>
        /// <value>
        /// The sort column.
        /// </value>
        SortableColumn SortColumn { get; }

        /// <summary>
        /// Sorts the specified sortable column.
        /// </summary>
        /// <param name="sortableColumn">The sortable column.</param>
        void Sort(SortableColumn sortableColumn);

        /// <summary>
        /// Occurs when [sort order changed].
        /// </summary>
        event System.EventHandler SortOrderChanged;
    }
}
