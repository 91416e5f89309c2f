namespace Velviza.Frs.Database.DataCollections
{
    /// <summary>
    /// IsDirty has no setter here, so callers of this interface change the dirty state only through
    /// CleanData or ResetData.
    /// </summary>
    public interface IDataState
    {
        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        bool IsDirty { get; }

        /// <summary>
        /// Cleans the data.
        /// </summary>
        void CleanData();

        /// <summary>
        /// Resets the data.
        /// </summary>
        void ResetData();
    }
}
