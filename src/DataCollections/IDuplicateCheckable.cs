namespace Velviza.Frs.Database.DataCollections
{
    /// <summary>
    /// Defines an interface with the ability to check if data within 
    /// it is duplicated.
    /// </summary>
    /// <typeparam name="T">Type of item to check for duplicates.</typeparam>
    public interface IDuplicateCheckable<T>
    {
        /// <summary>
        /// Determines if the value provided is a duplicate of another item within the list.
        /// </summary>
        /// <param name="dataItem">The data item to check.</param>
        /// <returns>
        /// **True** if the item is a duplicate, otherwise **false**.
        /// </returns>
        bool IsDuplicate(T dataItem);
    }
}
