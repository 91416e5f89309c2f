/*
 * Tests MapSubPlot as a view over one Map and an optional SubPlotInfo. Reading its properties
 * gives values derived from both objects, and setting them changes the wrapped objects themselves,
 * so callers' own references see every edit.
 */
using Velviza.Frs.Database.Data;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    public class MapSubPlotTests
    {
        [Theory]
        [InlineData(Map.MapType.RangeRow, 8)]
        [InlineData(Map.MapType.FourRow, 4)]
        public void ViewIsBuiltFromMapAndSubPlots(Map.MapType type, int rowsShown)
        {
            var subPlotInfo = new SubPlotInfo(new MapSize(2, 3), new PlotPosition(1, 1));
            // The same 6 by 8 map shows all 8 rows through the view as RangeRow but only 4 rows as
            // FourRow, while sub plots of 2 by 3 give 2 × 3 = 6 per plot.
            var view = new MapSubPlot(new Map(new MapSize(6, 8), new PlotPosition(1, 1)) { Type = type }, subPlotInfo);

            Assert.Equal(new MapSize(6, rowsShown), view.Map.MapSize);
            Assert.Equal(new MapSize(2, 3), subPlotInfo.MapSize);
            Assert.Equal(6, view.SubPlotsPerPlot);
            Assert.True(view.ContainsSubPlots);
            // Without a SubPlotInfo the view reports no sub plots.
            Assert.False(new MapSubPlot(new Map(), null).ContainsSubPlots);
        }

        [Fact]
        public void EditsWriteThroughToMapAndSubPlotInfo()
        {
            var map = new Map(new MapSize(6, 8), new PlotPosition(2, 3));
            var subPlotInfo = new SubPlotInfo(new MapSize(2, 3), new PlotPosition(1, 2));
            // StartRange replaces the first part of the map's start (2,3 becomes 4,3), RowsWide
            // the second part of its size, SubPlotStartRow the second part of the sub plot start
            // and SubPlotRangesDeep the first part of the sub plot size.
            var view = new MapSubPlot(map, subPlotInfo) { StartRange = 4, RowsWide = 9, SubPlotStartRow = 4, SubPlotRangesDeep = 5 };

            Assert.Equal(new PlotPosition(4, 3), map.StartPlotPosition);
            Assert.Equal(new MapSize(6, 9), map.MapSize);
            Assert.Equal(new PlotPosition(1, 4), subPlotInfo.StartPlotPosition);
            Assert.Equal(new MapSize(5, 3), subPlotInfo.MapSize);
            // Setting 4 sub plots per plot reshapes the 5 by 3 grid to 4 by 1.
            view.SubPlotsPerPlot = 4;
            Assert.Equal(new MapSize(4, 1), subPlotInfo.MapSize);
        }

        [Theory]
        [InlineData(Map.MapType.RangeRow, "Map Center and Range Row")]
        [InlineData(Map.MapType.FourRow, "Map Center and 4 Rows")]
        [InlineData(Map.MapType.PlotId, "Map Building Standard Plot ID.")]
        public void TypeIsShownByItsResourceName(Map.MapType type, string name)
        {
            var view = new MapSubPlot();
            view.Map.Type = type;
            Assert.Equal(name, view.Type);

            // Switching to another type first means the check below only passes if setting Type by
            // its resource name really changed the map.
            view.Map.Type = type == Map.MapType.PlotId ? Map.MapType.RangeRow : Map.MapType.PlotId;
            view.Type = name;
            Assert.Equal(type, view.Map.Type);
        }
    }
}
