using System;
using System.Collections.Generic;
using System.Threading;
using Velviza.Frs.Database.Data;
using Velviza.FRS.Logger;

namespace Velviza.Frs.Database.Search
{
    /// <summary>
    /// Runs one plot search at a time on a background thread and reports the outcome through
    /// SearchCompleted. Start stores the searcher and parameters and launches a new thread, all
    /// under a lock. Stop clears the thread field, so the running thread sees it is no longer
    /// current when it finishes and drops its results. A new Start leaves an earlier thread in the
    /// same state. A failed search is logged and reported with a null position list and the failed
    /// flag set.
    /// </summary>
    public class ThreadedSearcher : IThreadedSearcher
    {
        private readonly object _threadLock = new object();
        private IPlotSearcher _searcher;
        private SearchParameters _parameters;
        private Thread _thread;
        /// <summary>
        /// Set once the current thread has committed to raising its event, so Stop does not raise a
        /// second, cancelled completion for the same search.
        /// </summary>
        private bool _resultsPushed;
        public event EventHandler<PlotSearchCompletedEventArgs> SearchCompleted;

        private void RunThread()
        {
            IList<PlotPosition> positions = null;
            var searchFailed = false;
            try
            {
                positions = _searcher.FindPlots(_parameters);
            }
            catch (Exception ex)
            {
                // A search that fails ends as a cancelled one.
                ErrorLogger.WriteErrorToLog(ex.GetType().ToString(), ex.Message, ex.StackTrace);
                searchFailed = true;
            }

            SearchType searchType;
            SearchParameters searchParameters;
            // Reads the search type and parameters inside the lock so they belong to this thread's
            // search, since a concurrent Start replaces both fields.
            lock (_threadLock)
            {
                // Drops the results of a search that was stopped or started again.
                if (_thread != Thread.CurrentThread)
                {
                    return;
                }

                searchType = _searcher.SearchType;
                searchParameters = _parameters;
                _resultsPushed = true;
            }

            // Call delegate.
            if (SearchCompleted != null)
            {
                // Raised outside the lock on the background thread, so handlers may call Start or
                // Stop without blocking on the lock.
                SearchCompleted(this, new PlotSearchCompletedEventArgs(positions, searchType,
                                                                       searchParameters, searchFailed));
            }

            // Flags searching complete if not already called on the main thread.
            lock (_threadLock)
            {
                // A handler may have started a newer search. The flag is cleared only if this
                // thread is still the current one, so a newer search stays marked in progress.
                if (_thread == Thread.CurrentThread)
                {
                    SearchInProgress = false;
                }
            }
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

            lock (_threadLock)
            {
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
        }

        public void Stop()
        {
            bool searchCancelled;
            // A Stop before any Start, or after the results were pushed, raises nothing.
            lock (_threadLock)
            {
                // Only a search still running is cancelled.
                searchCancelled = _thread != null && !_resultsPushed;

                // Thread.Abort is not supported on .NET: the search thread runs on and drops its results.
                _thread = null;

                SearchInProgress = false;
            }

            if (searchCancelled && SearchCompleted != null)
            {
                // The cancelled completion has no positions and the failed flag set, the same form
                // as a failed search.
                SearchCompleted(this, new PlotSearchCompletedEventArgs(null, _searcher.SearchType,
                                                                       _parameters, true));
            }
        }

        /// <summary>
        /// Start sets this to true. Stop sets it to false, as does the current search thread once
        /// its event has been raised.
        /// </summary>
        public bool SearchInProgress { get; private set; }
    }
}
