namespace Velviza.Frs.Database.DataCollections {
    /// <summary>
    /// Class <see cref="SortableColumn"/> encapulates a set of options that must be set to sort a <see cref="PlotCollection"/>
    /// </summary>
    /// <remarks>
    /// <para>
    /// The sort key will be set to a <see cref="string"/> of the PlotsColumn's field to sort on.
    /// </para>
    /// <para>
    /// The sort key is set to the enumerator <see cref="SortType"/> to sort on.
    /// </para>
    /// </remarks>
    public class SortableColumn {

        /// <summary>
        /// Creates a new instance of SortableColumn with the sort type to ascending.
        /// </summary>
        public SortableColumn ( ) {
            // An empty key rather than null, so SortKey is never null on this path.
            SortKey = string.Empty;
            SortType = SortType.Ascending;
        }

        /// <summary>
        /// Creates a instance of SortableColumn with the sort key to the column to sort on.
        /// </summary>
        /// <param name="sortKey">The column to sort on.</param>
        public SortableColumn ( string sortKey ) {
            // sortKey is stored as given, even if it is null or empty. SortKey has no public
            // setter, so the key cannot be changed after construction.
            SortKey = sortKey;
            SortType = SortType.Ascending;
        }

        /// <summary>
        /// Creates a instance of SortableColumn with the sort key to the column to sort on and
        /// the sort type to <see cref="SortType"/>.
        /// </summary>
        /// <param name="sortKey">The column to sort on.</param>
        /// <param name="sortType">The sort type.</param>
        public SortableColumn ( string sortKey, SortType sortType ) {
            SortKey = sortKey;
            // SortType stays publicly settable, so the same column can switch between ascending
            // and descending without a new instance.
            SortType = sortType;
        }

        /// <summary>
        /// Gets the sort key.
        /// </summary>
        public string SortKey { get; private set; }

        /// <summary>
        /// Gets or sets the sort type.
        /// </summary>
        public SortType SortType { get; set; }
    }
}
