using System.Collections.Generic;

namespace Velviza.Frs.Database.DataCollections
{

    /// <summary>
    /// Delegate to retrieve data from the delegate.
    /// </summary>
    /// <typeparam name="T">The type of object to retrieve.</typeparam>
    public delegate List<T> MapDataListRetrievalDelegate<T>();

    /// <summary>
    /// Delegate to add data to delegate.
    /// </summary>
    /// <typeparam name="T">Type of object to add.</typeparam>
    public delegate int MapDataAddDelegate<T>(T dataItem);

    /// <summary>
    /// Delegate to update data in the delegate.
    /// </summary>
    /// <typeparam name="T">Type of object to update.</typeparam>
    public delegate void MapDataUpdateDelegate<T>(T dataItem);

    /// <summary>
    /// Delegate to delete data from the delegate.
    /// </summary>
    /// <typeparam name="T">Type of object to delete.</typeparam>
    public delegate void MapDataDeleteDelegate<T>(T dataItem);

    /// <summary>
    /// Defines an interface to retrieve map data from a list.
    /// </summary>
    /// <typeparam name="T">The type of map data being controlled.</typeparam>
    public interface IMapDataController<T>
    {
        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="dataItem">The item.</param>
        int Add(T dataItem);

        /// <summary>
        /// Deletes the specified data item.
        /// </summary>
        /// <param name="dataItem">Item to delete.</param>
        void Delete(T dataItem);

        /// <summary>
        /// Updates the specified item.
        /// </summary>
        /// <param name="dataItem">The item to update.</param>
        void Update(T dataItem);

        /// <summary>
        /// Gets the list.
        /// </summary>
        List<T> GetList();
    }
}
