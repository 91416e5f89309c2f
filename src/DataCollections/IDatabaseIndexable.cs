namespace Velviza.Frs.Database.DataCollections
{
    /// <summary>
    /// This interface is used to define a data type with the ability to have
    /// a unique identifier which can be used to uniquely identify it within a database.
    /// </summary>
    public interface IDatabaseIndexable
    {
        /// <summary>
        /// Gets the database identifier.
        /// </summary>
        /// <value>
        /// The database identifier.
        /// </value>
        int DatabaseId { get; set; }
    }
}
