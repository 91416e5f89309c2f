/*
 * Tests AscendingSorter and DescendingSorter, which compare SubMaps by the property named in their
 * key, and SubMap's edit tracking. A SubMap remembers its values at the last CleanData, so IsDirty
 * can report changes and ResetData can restore them.
 */
using System;
using System.Collections;
using System.Linq;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.DataCollections;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    public class SubMapSortingTests
    {
        /// <summary>
        /// The defaults give the reference SubMap, so two calls return equal objects.
        /// </summary>
        private static SubMap Loaded(int id = 1, string name = "Middle", SubMap.MapType type = SubMap.MapType.RangeRow)
        {
            return new SubMap(new PlotPosition(1, 2), new PlotPosition(3, 4)) { DatabaseId = id, Name = name, Type = type };
        }

        private static ArrayList SubMaps()
        {
            // Names and types are chosen so that sorting by Name and by Type give different
            // orders.
            return new ArrayList { Loaded(), Loaded(2, "East", SubMap.MapType.Identifier), Loaded(3, "West", SubMap.MapType.Trait) };
        }

        [Theory]
        [InlineData(false, "Name", "East Middle West")]
        [InlineData(true, "Name", "West Middle East")]
        [InlineData(false, "Type", "Middle West East")]
        public void SortersOrderSubMapsByKey(bool descending, string key, string expected)
        {
            // Ascending by Type puts RangeRow before Trait before Identifier.
            var list = SubMaps();
            list.Sort(descending ? new DescendingSorter(key) : new AscendingSorter(key));
            Assert.Equal(expected, string.Join(" ", list.Cast<SubMap>().Select(s => s.Name)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SortersRejectUnknownKeysAndItems(bool descending)
        {
            IComparer sorter = descending ? new DescendingSorter("Colour") : new AscendingSorter("Colour");

            // ArrayList.Sort wraps an exception from the comparer in an InvalidOperationException,
            // so the sorter's InvalidSortKeyException is found as the inner exception.
            var ex = Assert.Throws<InvalidOperationException>(() => SubMaps().Sort(sorter));
            Assert.IsType<InvalidSortKeyException>(ex.InnerException);
            // An item that is not a SubMap is rejected on either side, and ParamName names the
            // argument at fault.
            Assert.Throws<ArgumentException>(() => sorter.Compare(new object(), Loaded()));
            Assert.Equal("b", Assert.Throws<ArgumentException>(() => sorter.Compare(Loaded(), new object())).ParamName);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        public void EditsAreTrackedResetAndCleaned(int field)
        {
            var subMap = Loaded();
            subMap.CleanData();
            // The index from InlineData picks one of the six tracked properties to change.
            Action edit = new Action[]
            {
                () => subMap.Name = "North", () => subMap.Type = SubMap.MapType.Trait,
                () => subMap.CurrentNavigationId = 8, () => subMap.DatabaseId = 2,
                () => subMap.StartPlotPosition = new PlotPosition(2, 2), () => subMap.EndPlotPosition = new PlotPosition(5, 5)
            }[field];

            edit();
            Assert.True(subMap.IsDirty);
            subMap.ResetData();
            // After ResetData the SubMap equals a freshly built one again.
            Assert.Equal(Loaded(), subMap);
            Assert.False(subMap.IsDirty);
        }

        [Theory]
        [InlineData(1, "East", true)]
        [InlineData(2, "Middle", true)]
        [InlineData(2, "East", false)]
        public void DuplicateSharesNameOrId(int id, string name, bool duplicate)
        {
            // Two SubMaps are duplicates when they share a DatabaseId or a Name; only a difference
            // in both makes them distinct.
            Assert.Equal(duplicate, Loaded().IsDuplicate(Loaded(id, name)));
        }

        [Fact]
        public void UnsavedSubMapsAreResetAndTellApartByName()
        {
            var subMap = new SubMap { Name = "North" };
            subMap.CleanData();
            subMap.Name = "South";
            subMap.ResetData();
            Assert.Equal("North", subMap.Name);
            // Unsaved SubMaps with different names are not duplicates, even though neither has its
            // ID set.
            Assert.False(subMap.IsDuplicate(new SubMap { Name = "South" }));
        }
    }
}
