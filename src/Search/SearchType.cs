namespace Velviza.Frs.Database.Search
{
    /// <summary>
    /// SearchType.
    /// </summary>
    public enum SearchType
    {
        /// <summary>
        /// Search for all plots with an identifier matching the specified criteria.
        /// </summary>
        Identifier
    }
}
