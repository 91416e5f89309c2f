namespace Velviza.FRS.Database.DataCollections
{
    /// <summary>
    /// Interface to check information.
    /// </summary>
    public interface ICheckable
    {
        /// <summary>
        /// Determines whether this instance is checked.
        /// </summary>
        /// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
        bool IsChecked { get; set; }
    }
}
