using System;
using System.Collections.Generic;
using Velviza.Frs.Database.Data;

namespace Velviza.Frs.Database.Search {
    /// <summary>
    /// The class to search for plots by their identifier (search id and search key).
    /// </summary>
    public class IdentifierSearch : IPlotSearcher {
        private readonly SearchIdentifierDelegate _plotSearcher;

        /// <summary>
        /// Creates a new instance of <see cref="IdentifierSearch"/>.
        /// </summary>
        /// <param name="plotSearcher">The plot searcher.</param>
        public IdentifierSearch ( SearchIdentifierDelegate plotSearcher ) {
            // Checked at construction so that FindPlots can invoke the delegate without a null
            // test.
            if ( plotSearcher == null ) {
                throw new ArgumentNullException ( "plotSearcher", "The plot searcher delegate cannot be null." );
            }
            _plotSearcher = plotSearcher;
        }

        #region IPlotSearcher Members

        /// <summary>
        /// Returns a collection of plots that match the search parameters.
        /// </summary>
        /// <param name="searchParameters">
        /// Contains the parameters to search by. The search parameters must include the search type,
        /// search id, and search key.
        /// </param>
        /// <returns>a collection of plots that match the search parameters.</returns>
        public IList<PlotPosition> FindPlots ( SearchParameters searchParameters ) {
            if ( searchParameters == null ) {
                throw new ArgumentNullException ( "searchParameters", "The search parameters cannot be null." );
            }
            // The parameters are stored before the search runs, so SearchParameters reflects this
            // call even if the delegate throws. A null argument throws first and keeps the
            // previous value.
            SearchParameters = searchParameters;

            // Only SearchId and SearchKey are passed to the delegate; the other members of the
            // parameters are not passed on.
            return _plotSearcher.Invoke ( SearchParameters.SearchId, SearchParameters.SearchKey );
        }

        /// <summary>
        /// Gets the current parameters for the search type or <see langword="null"/> if not set.
        /// </summary>
        public SearchParameters SearchParameters { get; private set; }

        /// <summary>
        /// Gets the type of search.
        /// </summary>
        public SearchType SearchType {
            // Always Identifier, whatever search type the stored parameters hold.
            get { return SearchType.Identifier; }
        }

        #endregion IPlotSearcher Members
    }
}
