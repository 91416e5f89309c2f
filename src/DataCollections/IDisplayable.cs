namespace Velviza.FRS.Database.DataCollections
{
    /// <summary>
    /// Identifies data collections as displayable.
    /// </summary>
    public interface IDisplayable
    {
        /// <summary>
        /// Gets the name of the data collection to display.
        /// </summary>
        /// <value>The name of the display.</value>
        string DisplayName { get; }
    }
}
