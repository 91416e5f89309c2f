using System;

namespace Velviza.Frs.Database.Search
{
    /// <summary>
    /// Plot Searcher.
    /// </summary>
    public interface IThreadedSearcher
    {
        /// <summary>
        /// Starts the plot search.
        /// </summary>
        /// <param name="plotSearcher">The plot Searcher.</param>
        /// <param name="searchParameters">The search parameters.</param>
        void Start(IPlotSearcher plotSearcher, SearchParameters searchParameters);

        /// <summary>
        /// Stops the plot search.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets a value indicating whether [search in progress].
        /// </summary>
        /// <value><c>true</c> if [search in progress]; otherwise, <c>false</c>.</value>
        bool SearchInProgress { get; }

        /// <summary>
        /// Occurs when [search completed].
        /// </summary>
        event EventHandler<PlotSearchCompletedEventArgs> SearchCompleted;
    }
}
