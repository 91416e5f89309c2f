using System.Collections.Generic;
using Velviza.Frs.Database.Data;

namespace Velviza.Frs.Database.Search {
    /// <summary>
    /// The public interface to search for plots.
    /// </summary>
    public interface IPlotSearcher {
        /// <summary>
        /// Returns a collection of plots that match the search parameters.
        /// </summary>
        /// <param name="searchParameters"><see cref="SearchParameters"/></param>
        /// <returns>a a collection of plots that match the search parameters.</returns>
        IList<PlotPosition> FindPlots ( SearchParameters searchParameters );

        /// <summary>
        /// Gets the type of search.
        /// </summary>
        SearchType SearchType { get; }

        /// <summary>
        /// Gets the current parameters for the search type or <see langword="null"/> if not set.
        /// </summary>
        SearchParameters SearchParameters { get; }
    }
}
