using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// Resolves a plot or sub plot to its integer id. The createIfMissing flag decides whether a
    /// lookup for an unknown location may add a new record.
    /// </summary>
    public interface IPlotRecordCreator
    {
        /// <summary>
        /// Gets the plot identifier. Creates a new plot if one doesn't exist matching the specified
        /// location.
        /// </summary>
        /// <param name="plot">The plot.</param>
        /// <param name="createIfMissing">if set to <c>true</c> [create if missing].</param>
        /// <returns></returns>
        int GetPlotId(Plot plot, bool createIfMissing);

        /// <summary>
        /// Gets the sub plot identifier. returns a new sub plot with the associated plot Id.
        /// </summary>
        /// <param name="plot">The plot.</param>
        /// <param name="subPlot">The sub plot.</param>
        /// <param name="createIfMissing">if set to <c>true</c> [create if missing].</param>
        /// <returns></returns>
        int GetSubPlotId(Plot plot, SubPlot subPlot, bool createIfMissing);
    }
}
