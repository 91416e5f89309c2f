using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Search;
using Velviza.FRS.Database;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    /// <summary>
    /// In the Singletons collection because these tests use and reconnect the process-wide
    /// FrsDatabase.Instance.
    /// </summary>
    [Collection(TestEnvironment.Singletons)]
    public class SearchTests
    {
        /// <summary>
        /// This is 254 characters: 15 copies of a 16-character phrase plus 14 spaces. The copy with
        /// "!" on plot (2,3) is 255.
        /// </summary>
        private static readonly string LongText = string.Join(" ", Enumerable.Repeat("Merlot on 101-14", 15));

        // A 2 x 3 map whose identifiers Entry (int), Planted (date) and Variety (text) hold values on some plots.
        private static int[] NewSearchMap()
        {
            string folder = TestEnvironment.NewFolder();
            FrsDatabase.Instance.System.Connect(Path.Combine(folder, "System.sdf"));
            FrsDatabase.Instance.CreateNewMap(Path.Combine(folder, "Map.sdf"),
                new Map(new MapSize(2, 3), new PlotPosition(1, 1)) { Name = "Search", Type = Map.MapType.RangeRow }, true);
            MapDatabase map = FrsDatabase.Instance.Map;

            var types = new[] { Identifier.IdentifierType.Int, Identifier.IdentifierType.DateTime, Identifier.IdentifierType.String };
            int[] ids = types.Select((type, i) => map.AddIdentifierRecord(
                new Identifier { Name = type.ToString(), DisplayName = type.ToString(), SortOrder = i + 3, Type = type })).ToArray();
            var values = new[]
            {
                new object[] { 7, new DateTime(2020, 5, 1, 8, 30, 0), "Merlot" }, new object[] { 8, new DateTime(2020, 5, 2), "merlot" },
                new object[] { 70, new DateTime(2021, 5, 1), "Merlot Noir" }, new object[] { 7.5, new DateTime(2020, 5, 1), "Mer" },
                new object[] { null, null, LongText }, new object[] { 7, new DateTime(2020, 6, 1), LongText + "!" },
            };
            for (int k = 0; k < values.Length; k++)
            {
                // Plot k sits at range k / 3 + 1, row k % 3 + 1, so k = 4 gives (2,2).
                var position = new PlotPosition(k / 3 + 1, k % 3 + 1);
                int plotId = map.AddPlotRecord(new Plot(position, position));
                for (int i = 0; i < ids.Length; i++)
                {
                    var data = new IdentifierData { PlotId = plotId, IdentifierId = ids[i] };
                    object value = values[k][i];
                    // The value's type picks the column. 7.5 stays a double, so an int key of 7
                    // must not match it. Null leaves the record with no data at all.
                    if (value is string)
                        data.StringDataId = map.AddStringData((string)value);
                    else if (value is DateTime)
                        data.DateData = (DateTime)value;
                    else if (value != null)
                        data.NumericData = Convert.ToDouble(value);
                    map.AddIdentifierDataRecord(data);
                }
            }
            return ids;
        }

        private static string Positions(IEnumerable<PlotPosition> positions)
        {
            // Sorted, so checks don't depend on the order plots come back in.
            return string.Join(";", positions.Select(p => p.Range + "," + p.Row).OrderBy(p => p));
        }

        [Fact]
        public void ThreadedSearcherPushesThePlotsAnIdentifierSearchFinds()
        {
            int[] ids = NewSearchMap();
            var searcher = new ThreadedSearcher();
            var completed = new List<PlotSearchCompletedEventArgs>();
            // SearchCompleted can be raised on another thread, hence the lock here and on every
            // read.
            searcher.SearchCompleted += (sender, e) => { lock (completed) completed.Add(e); };
            var parameters = new SearchParameters(ids[2], "mErLoT", typeof(string));

            searcher.Start(new IdentifierSearch(FrsDatabase.Instance.Map.FindPlotsByIdentifier), parameters);

            Assert.True(SpinWait.SpinUntil(() => !searcher.SearchInProgress, 10000));
            PlotSearchCompletedEventArgs result = Assert.Single(completed);
            Assert.False(result.SearchCanceled);
            Assert.Same(parameters, result.SearchParameters);
            // Text matching ignores case but needs the whole value: Merlot and merlot match,
            // Merlot Noir and Mer do not.
            Assert.Equal("1,1;1,2", Positions(result.PlotPositions));

            // Stopping a search whose results were pushed tells no one again.
            searcher.Stop();
            Assert.Single(completed);
            Assert.False(searcher.SearchInProgress);
        }

        public static IEnumerable<object[]> Keys()
        {
            // 7 finds plots (1,1) and (2,3) only; 70 and 7.5 do not match.
            yield return new object[] { 0, 7, "1,1;2,3" };
            // Dates match by day, not time. 23:00 on 1 May 2020 finds both the 08:30 value and the
            // midnight value of that day.
            yield return new object[] { 1, new DateTime(2020, 5, 1, 23, 0, 0), "1,1;2,1" };
            // The upper-cased 254-character text finds its plot but not the copy with "!"
            // appended.
            yield return new object[] { 2, LongText.ToUpperInvariant(), "2,2" };
        }

        [Theory]
        [MemberData(nameof(Keys))]
        public void IdentifierSearchFindsThePlotsWhoseIdentifierHoldsTheKey(int identifier, object key, string expected)
        {
            int[] ids = NewSearchMap();
            var search = new IdentifierSearch(FrsDatabase.Instance.Map.FindPlotsByIdentifier);

            IList<PlotPosition> found = search.FindPlots(new SearchParameters(ids[identifier], key, key.GetType()));

            Assert.Equal(expected, Positions(found));
        }

        [Theory]
        [InlineData(null)]
        [InlineData(true)]
        public void IdentifierSearchRefusesAMissingOrUnknownKey(object key)
        {
            var search = new IdentifierSearch(FrsDatabase.Instance.Map.FindPlotsByIdentifier);

            // The declared type is int both times, so the refusal comes from the key itself.
            Assert.Throws<InvalidSearchParameterException>(() => search.FindPlots(new SearchParameters(3, key, typeof(int))));
        }

        [Fact]
        public void StopEndsASearchAsCancelledAndDropsItsLateResults()
        {
            var entered = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            var returned = new ManualResetEventSlim();
            var search = new IdentifierSearch((identifierId, key) =>
            {
                entered.Set();
                gate.Wait();
                returned.Set();
                return new List<PlotPosition> { new PlotPosition(1, 1) };
            });
            var searcher = new ThreadedSearcher();
            var completed = new List<PlotSearchCompletedEventArgs>();
            searcher.SearchCompleted += (sender, e) => { lock (completed) completed.Add(e); };
            searcher.Start(search, new SearchParameters(3, 5, typeof(int)));
            // Wait until the search is blocked inside the delegate, so Stop meets a running
            // search.
            Assert.True(entered.Wait(10000));
            Assert.True(searcher.SearchInProgress);

            searcher.Stop();

            // Stop does not wait for the blocked delegate. It reports one cancelled completion
            // with no plots before it returns.
            Assert.False(searcher.SearchInProgress);
            PlotSearchCompletedEventArgs cancelled = Assert.Single(completed);
            Assert.True(cancelled.SearchCanceled);
            Assert.Empty(cancelled.PlotPositions);

            // Let the delegate finish. Its late result must never be pushed, checked over half a
            // second.
            gate.Set();
            Assert.True(returned.Wait(10000));
            Assert.False(SpinWait.SpinUntil(() => { lock (completed) return completed.Count > 1; }, 500));
            Assert.False(searcher.SearchInProgress);
        }

        [Fact]
        public void AHandlerThatStopsAndStartsAgainKeepsTheNewSearchRunning()
        {
            var gate = new ManualResetEventSlim();
            var search = new IdentifierSearch((identifierId, key) =>
            {
                if ((int)key == 6)
                    gate.Wait();
                return new List<PlotPosition> { new PlotPosition((int)key, 1) };
            });
            var first = new SearchParameters(3, 5, typeof(int));
            var second = new SearchParameters(3, 6, typeof(int));
            var searcher = new ThreadedSearcher();
            var completed = new List<PlotSearchCompletedEventArgs>();
            searcher.SearchCompleted += (sender, e) =>
            {
                lock (completed) completed.Add(e);
                // Stopping and restarting inside the first search's handler must leave the second
                // search running.
                if (e.SearchParameters == first)
                {
                    searcher.Stop();
                    searcher.Start(search, second);
                }
            };

            searcher.Start(search, first);

            Assert.True(SpinWait.SpinUntil(() => { lock (completed) return completed.Count > 0; }, 10000));
            // The second search blocks on the gate. Still being in progress after 500 ms shows
            // that the first search's ending did not clear the flag.
            Assert.False(SpinWait.SpinUntil(() => !searcher.SearchInProgress, 500));
            // Stop after results were pushed adds no cancelled event.
            Assert.False(Assert.Single(completed).SearchCanceled);
            gate.Set();
            Assert.True(SpinWait.SpinUntil(() => !searcher.SearchInProgress, 10000));
            Assert.Equal(2, completed.Count);
            Assert.Same(second, completed[1].SearchParameters);
            Assert.Equal("6,1", Positions(completed[1].PlotPositions));
        }

        [Fact]
        public void ASearchThatFailsEndsAsCancelled()
        {
            var searcher = new ThreadedSearcher();
            var completed = new List<PlotSearchCompletedEventArgs>();
            searcher.SearchCompleted += (sender, e) => { lock (completed) completed.Add(e); };

            // A search that throws ends as a single cancelled completion.
            searcher.Start(new IdentifierSearch((identifierId, key) => { throw new InvalidOperationException("lost"); }),
                           new SearchParameters(3, 5, typeof(int)));

            Assert.True(SpinWait.SpinUntil(() => !searcher.SearchInProgress, 10000));
            Assert.True(Assert.Single(completed).SearchCanceled);
        }
    }
}
