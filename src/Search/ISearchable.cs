using System;
using Velviza.Frs.Database.DataCollections;

namespace Velviza.Frs.Database.Search
{
    /// <summary>
    /// Searchable item.
    /// </summary>
    /// <seealso cref="Velviza.Frs.Database.DataCollections.IDatabaseIndexable" />
    /// <seealso cref="IDisplayable" />
    public interface ISearchable : IDatabaseIndexable, IDisplayable
    {
        /// <summary>
        /// Determines whether [is valid search key] [the specified search key].
        /// </summary>
        /// <param name="searchKey">The search key.</param>
        /// <returns><c>true</c> if [is valid search key] [the specified search key]; otherwise, <c>false</c>.</returns>
        bool IsValidSearchKey(object searchKey);

        /// <summary>
        /// Gets a value indicating whether this instance is searchable.
        /// </summary>
        /// <value><c>true</c> if this instance is searchable; otherwise, <c>false</c>.</value>
        bool IsSearchable { get; }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        Type DataType { get; }
    }
}
