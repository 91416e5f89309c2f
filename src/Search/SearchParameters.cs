using System;

namespace Velviza.Frs.Database.Search
{
    /// <summary>
    /// SearchParameters.
    /// </summary>
    public class SearchParameters
    {
        /// <summary>
        /// Gets the search identifier.
        /// </summary>
        /// <value>SearchId.</value>
        public int SearchId { get; private set; }

        /// <summary>
        /// Gets the search key.
        /// </summary>
        /// <value>SearchKey.</value>
        public object SearchKey { get; private set; }

        /// <summary>
        /// Gets the data type of the search key.
        /// </summary>
        /// <value>The type of the requested search key.</value>
        public Type SearchDataType { get; private set; }

        /// <summary>
        /// Defines the plot types the search should be restricted to.
        /// </summary>
        /// <remarks>To ensure the search is only restricted by the items specified here,
        /// don't use reserved ids. The search script returns each reserved value type
        /// plus all non-reserved values greater than the provided search keys.</remarks>
        /// <value>The search collection types.</value>
        public int SearchCollectionType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchParameters"/> class.
        /// </summary>
        /// <param name="searchId">Search ID.</param>
        /// <param name="searchKey">Search key.</param>
        /// <param name="searchDataType">Type of search data.</param>
        public SearchParameters(int searchId, object searchKey, Type searchDataType)
        {
            // These three are fixed at construction. Only SearchCollectionType can change
            // afterwards.
            SearchId = searchId;
            SearchKey = searchKey;
            SearchDataType = searchDataType;
        }

        /// <summary>
        /// Determines whether this instance is equal to the specified object.
        /// </summary>
        /// <param name="obj">The object to check.</param>
        /// <returns>**true** if the current object is the same as the specified 
        /// **object**; otherwise, **false**.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // This uses an exact type test rather than is or as, so an instance of a derived type
            // never equals a SearchParameters. That keeps Equals symmetric.
            if (obj.GetType() != typeof(SearchParameters))
            {
                return false;
            }

            return Equals((SearchParameters)obj);
        }

        /// <summary>
        /// Determines whether this instance is equal to the specified object.
        /// </summary>
        /// <param name="other">The object to check.</param>
        /// <returns>**true** if the current object is the same as the specified 
        /// **object**; otherwise, **false**.</returns>
        public bool Equals(SearchParameters other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Only SearchId and SearchKey take part. Instances that differ only in SearchDataType
            // or SearchCollectionType compare equal. Keys go through object.Equals, so two null
            // keys match.
            return other.SearchId == SearchId && Equals(other.SearchKey, SearchKey);
        }

        /// <summary>
        /// Gets the get hash code.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the same two fields as Equals. For example, SearchId 2 with a null
                // key gives 2 * 397 = 794. Unchecked lets large ids wrap instead of throwing.
                return (SearchId * 397) ^ (SearchKey != null ? SearchKey.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Compares two objects for equality.
        /// </summary>
        /// <param name="left">The left hand value to check.</param>
        /// <param name="right">The right hand value to check.</param>
        public static bool operator ==(SearchParameters left, SearchParameters right)
        {
            // This resolves to the static object.Equals, which handles null on either side before
            // calling the virtual Equals, so null == null is true.
            return Equals(left, right);
        }

        /// <summary>
        /// Compares two objects not being equal.
        /// </summary>
        /// <param name="left">The left hand value to check.</param>
        /// <param name="right">The right hand value to check.</param>
        public static bool operator !=(SearchParameters left, SearchParameters right)
        {
            return !Equals(left, right);
        }
    }
}
