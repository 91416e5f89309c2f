using System;
using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache {
    /// <summary>
    /// Represents the plot record creator interface connects with the <see cref="PlotCacheController"/>
    /// to create database record id's.
    /// </summary>
    public class PlotRecordCreator : IPlotRecordCreator {
        private readonly GetPlotIdDelegate _getPlotRecordId;
        private readonly GetSubPlotIdDelegate _getSubPlotRecordId;

        /// <summary>
        /// Creates a new instance of the <see cref="PlotRecordCreator"/> class with the pointers to the
        /// methods to that will create the record ids.
        /// </summary>
        /// <param name="getPlotRecordId">The <see cref="GetPlotIdDelegate"/>.</param>
        /// <param name="getSubPlotRecordId">The <see cref="GetSubPlotIdDelegate"/>.</param>
        public PlotRecordCreator ( GetPlotIdDelegate getPlotRecordId, GetSubPlotIdDelegate getSubPlotRecordId ) {
            // Both delegates are checked here so that GetPlotId and GetSubPlotId can invoke them
            // without a null test. A missing delegate fails at construction rather than at the
            // first lookup.
            if ( getPlotRecordId == null ) {
                throw new ArgumentNullException ( "getPlotRecordId", "The plot record id retrieval delegate cannot be null." );
            }
            if ( getSubPlotRecordId == null ) {
                throw new ArgumentNullException ( "getSubPlotRecordId", "The sub plot record id retrieval delegate cannot be null." );
            }
            // The delegates are readonly and set only here, so every lookup uses the pair supplied
            // at construction.
            _getPlotRecordId = getPlotRecordId;
            _getSubPlotRecordId = getSubPlotRecordId;
        }

        #region IPlotRecordCreator Members

        /// <summary>
        /// Retrieves the <see cref="Plot.RecordId"/> from the database device using the
        /// <see cref="IPlotRecordCreator"/> plot.
        /// </summary>
        /// <param name="plot">
        /// The <see cref="Plot"/> whose record id to retrieve and is case insensitive.
        /// </param>
        /// <param name="createIfMissing">
        /// Create the record is it is missing if <see langword="true"/> or don't create it if
        /// <see langword="false"/> .
        /// </param>
        /// <returns>the plot record id.</returns>
        public int GetPlotId ( Plot plot, bool createIfMissing ) {
            // The delegate decides whether a missing record is created. Its result and any
            // exception it throws reach the caller unchanged, and plot is not checked for null
            // here.
            return _getPlotRecordId.Invoke ( plot, createIfMissing );
        }

        /// <summary>
        /// Retrieves the <see cref="SubPlot.RecordId"/> from the database device using the
        /// <see cref="IPlotRecordCreator"/> plot and subPlot.
        /// </summary>
        /// <param name="plot">The plot.</param>
        /// <param name="subPlot">The subPlot.</param>
        /// <param name="createIfMissing">
        /// Create the record is it is missing if <see langword="true"/> or don't create it if
        /// <see langword="false"/> .
        /// </param>
        /// <returns>the subplot record id.</returns>
        public int GetSubPlotId ( Plot plot, SubPlot subPlot, bool createIfMissing ) {
            // plot and subPlot are passed through as given, with no null checks here.
            return _getSubPlotRecordId.Invoke ( plot, subPlot, createIfMissing );
        }

        #endregion IPlotRecordCreator Members
    }
}
