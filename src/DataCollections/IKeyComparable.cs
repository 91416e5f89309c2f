using System;

namespace Velviza.Frs.Database.DataCollections
{
    /// <summary>
    /// The interface is used to define a data type which has a key that can
    /// be compared in a direct string comparison.  This is useful when a database
    /// type has a key which doesn't need to be comparable.  An example of this is
    /// to perform string comparisons of dates or numbers in cases where the original
    /// application is using the information directly and an object to hold the
    /// equivalent information in the database isn't necessary.
    /// </summary>
    public interface IKeyComparable : IComparable
    {
        /// <summary>
        /// Gets or sets the comparison key.
        /// </summary>
        /// <value>
        /// The compare key.
        /// </value>
        string CompareKey { get; set; }
    }
}
