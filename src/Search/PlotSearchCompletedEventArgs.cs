using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Velviza.Frs.Database.Data;

namespace Velviza.Frs.Database.Search
{
    /// <summary>
    /// Represents a class that contains event data for the plot search completed event.
    /// </summary>
    public class PlotSearchCompletedEventArgs : EventArgs
    {   
        /// <summary>
        /// Constructs a new instance of PlotSearchCompletedEventArgs.
        /// </summary>
        public PlotSearchCompletedEventArgs(IList<PlotPosition> plotPositions, SearchType searchType, SearchParameters searchParameters, bool cancelled)
        {
            // A null list becomes an empty collection, so handlers can always enumerate
            // PlotPositions without a null check. A non-null list is wrapped rather than copied,
            // so later changes to the caller's list show through.
            this.PlotPositions = plotPositions != null
                                     ? new ReadOnlyCollection<PlotPosition>(plotPositions)
                                     : new ReadOnlyCollection<PlotPosition>(new List<PlotPosition>());
            // Unlike the position list, the search type and parameters are stored with no null
            // check.
            this.SearchType = searchType;
            this.SearchParameters = searchParameters;
            this.SearchCanceled = cancelled;
        }

        /// <summary>
        /// Hold the search canceled flag
        /// </summary>
        public bool SearchCanceled { get; private set; }
        
        /// <summary>
        /// The list of plot positions that will be used for the PlotSearchCompleted.
        /// </summary>
        public ReadOnlyCollection<PlotPosition> PlotPositions { get; private set; }

        /// <summary>
        /// Gets the search type used for the PlotSearchCompleted event.
        /// </summary>
        public SearchType SearchType { get; private set; }

        /// <summary>
        /// Gets the search parameters used for the PlotSearchCompleted event.
        /// </summary>
        public SearchParameters SearchParameters { get; private set; }
    }
}
