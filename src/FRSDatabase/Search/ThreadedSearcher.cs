using System;
using System.Collections.Generic;
using System.Threading;
using Velviza.Frs.Database.Data;

namespace Velviza.Frs.Database.Search
{
    public class ThreadedSearcher : IThreadedSearcher
    {
        private IPlotSearcher _searcher;
        private SearchParameters _parameters;
        private Thread _thread;
        private bool _resultsPushed;
        public event EventHandler<PlotSearchCompletedEventArgs> SearchCompleted;

        private void RunThread()
        {
            IList<PlotPosition> positions = _searcher.FindPlots(_parameters);

            // Drops the results of a search that was stopped or started again.
            if (_thread != Thread.CurrentThread)
            {
                return;
            }

            // Call delegate.
            if (SearchCompleted != null)
            {
                SearchCompleted(this, new PlotSearchCompletedEventArgs(positions, _searcher.SearchType,
                                                                       _parameters, false));
            }

            _resultsPushed = true;

            // Flags searching complete if not already called on the main thread.
            SearchInProgress = false;
        }

        public void Start(IPlotSearcher plotSearcher, SearchParameters searchParameters)
        {
            if (plotSearcher == null)
            {
                throw new ArgumentNullException("plotSearcher", "The plot searcher cannot be null.");
            }

            if (searchParameters == null)
            {
                throw new ArgumentNullException("searchParameters", "The search parameters cannot be null.");
            }

            _searcher = plotSearcher;
            _parameters = searchParameters;
            _resultsPushed = false;

            // Create prime searchign thread.
            _thread = new Thread(RunThread) {Name = "Threaded Search Thread", IsBackground = true};

            // Indicate searching is in progress.
            SearchInProgress = true;

            // Start thread.
            _thread.Start();
        }

        public void Stop()
        {
            // Thread.Abort is not supported on .NET: the search thread runs on and drops its results.
            _thread = null;

            SearchInProgress = false;

            if (!_resultsPushed && SearchCompleted != null)
            {
                SearchCompleted(this, new PlotSearchCompletedEventArgs(null, _searcher.SearchType,
                                                                       _parameters, true));
            }
        }

        public bool SearchInProgress { get; private set; }
    }
}
