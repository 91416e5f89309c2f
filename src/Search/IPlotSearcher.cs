using System.Collections.Generic;
using Velviza.Frs.Database.Data;

namespace Velviza.Frs.Database.Search
{
    /// <summary>
    /// Interface that details object used to search plots.
    /// </summary>
    public interface IPlotSearcher
    {
        /// <summary>
        /// Gets plot positions found in the search.
        /// </summary>
        /// <value>The plot positions identified in the search.</value>
        IList<PlotPosition> FindPlots(SearchParameters searchParameters);

        /// <summary>
        /// Gets the type of the search.
        /// </summary>
        /// <value>The type of the search.</value>
        SearchType SearchType { get; }

        /// <summary>
        /// Gets search parameters.
        /// </summary>
        /// <value>Search parameters.</value>
        SearchParameters SearchParameters { get; }
    }
}
