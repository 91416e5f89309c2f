namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// Plot key.
    /// </summary>
    public class PlotKey
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="plotId">The plot ID.</param>
        /// <param name="subPlotId">The sub plot ID.</param>
        public PlotKey(int plotId, int subPlotId)
        {
            // Both IDs are stored as given with no range check, so zero or negative values are
            // kept.
            PlotId = plotId;
            SubPlotId = subPlotId;
        }

        #region Properties

        /// <summary>
        /// Gets the plot ID.
        /// </summary>
        public int PlotId { get; private set; }

        /// <summary>
        /// Gets the sub plot ID.
        /// </summary>
        public int SubPlotId { get; private set; }
        #endregion
    }
}
