namespace Velviza.Frs.Database.DataCollections
{
    /// <summary>
    /// Enumeration for the type of sorting being performed.
    /// </summary>
    public enum SortType
    {
        /// <summary>
        /// Ascending has the value 0, so a defaulted SortType is Ascending.
        /// </summary>
        Ascending,

        Descending
    }
}
