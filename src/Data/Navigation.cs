namespace Velviza.Frs.Database.Data
{
    /// <summary>
    /// Available directions to navigate 
    /// </summary>
    public enum Direction
    {
        Up = 0,

        Down,

        Left,

        Right
    }

    /// <summary>
    /// Possible Navigation patterns
    /// </summary>
    public enum NavigationPattern
    {
        /// <summary>
        /// Serpentine is pinned to 0, so a defaulted NavigationPattern reads as Serpentine.
        /// </summary>
        Serpentine = 0,

        Sequential,

        Circular,

        None
    }
}
