/*
 * Tests PlotPositionCalculator's conversions between a plot's physical range and row, its standard
 * plot ID and its display position, for plots and sub plots. The tests use in-memory Map and
 * SubPlotInfo objects only.
 */
using System;
using Velviza.FRS.Database.Cache;
using Velviza.Frs.Database.Data;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    public class PlotPositionCalculatorTests
    {
        // 5 ranges by 5 rows: Map's defaults, 1-25; reps of 12 plots, 1-12, 101-112 and 201; reps of 4 plots, 301-304 to 901.
        [Theory]
        [InlineData(Map.LayoutPattern.Sequential, Map.PatternDirection.Horizontal, 1, 1, 1, 6, 2)]
        [InlineData(Map.LayoutPattern.Sequential, Map.PatternDirection.Vertical, 1, 1, 1, 2, 6)]
        [InlineData(Map.LayoutPattern.Serpentine, Map.PatternDirection.Horizontal, 1, 1, 1, 10, 2)]
        [InlineData(Map.LayoutPattern.Serpentine, Map.PatternDirection.Vertical, 1, 1, 1, 2, 10)]
        [InlineData(Map.LayoutPattern.Sequential, Map.PatternDirection.Horizontal, 1, 100, 12, 6, 2)]
        [InlineData(Map.LayoutPattern.Serpentine, Map.PatternDirection.Vertical, 1, 100, 12, 2, 10)]
        [InlineData(Map.LayoutPattern.Serpentine, Map.PatternDirection.Horizontal, 301, 100, 4, 502, 302)]
        [InlineData(Map.LayoutPattern.Sequential, Map.PatternDirection.Vertical, 301, 100, 4, 302, 402)]
        public void StandardPlotIdAndPhysicalPositionAreInverses(Map.LayoutPattern pattern, Map.PatternDirection direction,
                                                                 int start, int repIncrement, int plotsPerRep, int id21, int id12)
        {
            // Each call builds a new calculator from the same settings, so each conversion below
            // runs on its own instance.
            Func<PlotPositionCalculator> calculator = () => new PlotPositionCalculator(new Map(new MapSize(5, 5), new PlotPosition(1, 1))
            {
                MapLayoutPattern = pattern, MapPatternDirection = direction,
                StartingPlotIdentifier = start, RepIncrement = repIncrement, PlotsPerRep = plotsPerRep
            }, new SubPlotInfo());

            // Sequential horizontal numbering from 1 gives 1,1 to 1,5 the IDs 1 to 5, so 2,1 is 6
            // and 1,2 is 2; serpentine reverses range 2, putting 2,1 at 10.
            Assert.Equal(id21, calculator().GetStandardPlotId(new PlotPosition(2, 1)));
            // With 4 plots per rep from 301 and reps 100 apart, serpentine 2,1 is the tenth plot,
            // offset 1 in the third rep, so 301 + 200 + 1 = 502.
            Assert.Equal(id12, calculator().GetStandardPlotId(new PlotPosition(1, 2)));
            // Each of the 25 positions must come back unchanged from its ID.
            for (int range = 1; range <= 5; range++)
                for (int row = 1; row <= 5; row++)
                {
                    var position = new PlotPosition(range, row);
                    Assert.Equal(position, calculator().GetPlotPhysicalPosition(calculator().GetStandardPlotId(position)));
                }
        }

        [Fact]
        public void DisplayPositionsConvertBothWays()
        {
            // Physical 3,2 is displayed at 5 + 2 × 2 = 9 and 2 + 3 × 1 = 5.
            var map = new Map(new MapSize(5, 5), new PlotPosition(5, 2)) { RangeIncrement = 2, RowIncrement = 3 };
            // Sub plot 2,3 is displayed at 2 + 1 × 1 = 3 and 1 + 2 × 2 = 5, as its ranges step by
            // 1.
            var calculator = new PlotPositionCalculator(map, new SubPlotInfo(new MapSize(3, 3), new PlotPosition(2, 1)) { RowIncrement = 2 });

            Assert.Equal(new PlotPosition(9, 5), calculator.GetPlotDisplayPosition(new PlotPosition(3, 2)));
            Assert.Equal(new PlotPosition(3, 2), calculator.GetPlotPhysicalPosition(new PlotPosition(9, 5)));
            Assert.Equal(new PlotPosition(3, 5), calculator.GetSubPlotDisplayPosition(new PlotPosition(2, 3)));
            Assert.Equal(new PlotPosition(2, 3), calculator.GetSubPlotPhysicalPosition(new PlotPosition(3, 5)));
            // Under the PlotId type, display and physical positions are the same.
            map.Type = Map.MapType.PlotId;
            Assert.Equal(new PlotPosition(3, 2), calculator.GetPlotDisplayPosition(new PlotPosition(3, 2)));
            Assert.Equal(new PlotPosition(3, 2), calculator.GetPlotPhysicalPosition(new PlotPosition(3, 2)));
        }

        [Fact]
        public void ZeroIncrementCannotBeDividedBy()
        {
            var calculator = new PlotPositionCalculator(new Map { RangeIncrement = 0 }, null);
            // Turning a display position back into a physical one divides by the range increment,
            // so an increment of 0 throws.
            Assert.Throws<DivideByZeroException>(() => calculator.GetPlotPhysicalPosition(new PlotPosition(1, 1)));
        }
    }
}
