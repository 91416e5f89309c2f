using System;
using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache
{
    public class CacheItemCreator
    {
        /// <summary>
        ///     Class to create a CacheItem from navigation details.
        /// </summary>
        public CacheItemCreator(PlotPositionCalculator plotPositionCalculator, IPlotRecordCreator plotRecordCreator)
        {
            if (plotPositionCalculator == null)
            {
                throw new ArgumentNullException("plotPositionCalculator", "The plot position calculator cannot be null.");
            }
            this._plotPositionCalculator = plotPositionCalculator;
            this._plotRecordCreator = plotRecordCreator;
        }

        private readonly PlotPositionCalculator _plotPositionCalculator;
        private readonly IPlotRecordCreator _plotRecordCreator;

        /// <summary>
        ///     Given some arguments create CacheItem for a plot and subplot.
        /// </summary>
        /// <param name="plotPosition">
        ///     PlotPosition to create the CacheItem for.
        /// </param>
        /// <param name="subPlotPosition">
        ///     null or subplot navigtion position to create the CacheItem for
        /// </param>
        /// <param name="createIfMissing">
        ///     Set to false for the plot and subplot codes to be set to the
        ///     value 'missing' otherwise set to true.
        /// </param>
        /// <returns>
        ///     CacheItem with the appropriate elements set for the navigation item.
        /// </returns>
        public CacheItem CreatePlotCacheItem(
            PlotPosition plotPosition, PlotPosition subPlotPosition, bool createIfMissing)
        {
            var displayPosition = _plotPositionCalculator.GetPlotDisplayPosition(plotPosition);

            Plot plot = new Plot(plotPosition, displayPosition)
            {
                StandardPlotId = _plotPositionCalculator.GetStandardPlotId(plotPosition),
                PlotStatus = Plot.Status.Active
            };

            // The plot id is fetched first, and the subplot lookup below is passed this same plot
            // object.
            var plotId = _plotRecordCreator.GetPlotId(plot, createIfMissing);
            // Without a subplot position, the item carries subplot id 0 and a NonActive subplot
            // status.
            var subPlotId = 0;
            var subPlotStatus = Plot.Status.NonActive;
            if (!PlotPosition.IsNullOrEmpty(subPlotPosition))
            {
                // The subplot is displayed at its own position. Only the plot's display position
                // goes through the calculator.
                var displaySubplotPosition = subPlotPosition;

                var subPlot = new SubPlot(subPlotPosition) { DisplayPlotPosition = displaySubplotPosition, PlotStatus = Plot.Status.Active };
                subPlotId = _plotRecordCreator.GetSubPlotId(plot, subPlot, createIfMissing);

                // The status is read after GetSubPlotId, so the cache item holds whatever status
                // the subplot object has once that call returns.
                subPlotStatus = subPlot.PlotStatus;
            }

            // Create the cache item now it has been set up.
            var cacheItem = new CacheItem(plotId, subPlotId) { PlotStatus = plot.PlotStatus, SubPlotStatus = subPlotStatus };
            return cacheItem;
        }
    }
}
