namespace Velviza.Frs.Database.Search
{
    /// <summary>
    /// Identifies search items as displayable.
    /// </summary>
    public interface IDisplayable
    {
        /// <summary>
        /// Gets the name to display.
        /// </summary>
        /// <value>The name of the display.</value>
        string DisplayName { get; }
    }
}
