using System;
using Velviza.FRS.Database.Cache;
using Velviza.Frs.Database.Data;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    public class PlotPositionCalculatorTests
    {
        // 3 ranges by 4 rows, two reps of 6 plots: 101-106 and 201-206.
        [Theory]
        [InlineData(Map.LayoutPattern.Serpentine, Map.PatternDirection.Horizontal, 202, 102)]
        [InlineData(Map.LayoutPattern.Sequential, Map.PatternDirection.Horizontal, 105, 102)]
        [InlineData(Map.LayoutPattern.Serpentine, Map.PatternDirection.Vertical, 102, 106)]
        [InlineData(Map.LayoutPattern.Sequential, Map.PatternDirection.Vertical, 102, 104)]
        public void StandardPlotIdAndPhysicalPositionAreInverses(Map.LayoutPattern pattern, Map.PatternDirection direction, int id21, int id12)
        {
            var calculator = new PlotPositionCalculator(new Map(new MapSize(3, 4), new PlotPosition(1, 1))
            {
                MapLayoutPattern = pattern, MapPatternDirection = direction,
                StartingPlotIdentifier = 101, RepIncrement = 100, PlotsPerRep = 6
            }, new SubPlotInfo());

            Assert.Equal(id21, calculator.GetStandardPlotId(new PlotPosition(2, 1)));
            Assert.Equal(id12, calculator.GetStandardPlotId(new PlotPosition(1, 2)));
            for (int range = 3; range >= 1; range--)
                for (int row = 1; row <= 4; row++)
                {
                    var position = new PlotPosition(range, row);
                    Assert.Equal(position, calculator.GetPlotPhysicalPosition(calculator.GetStandardPlotId(position)));
                }
        }

        [Fact]
        public void DisplayPositionsConvertBothWays()
        {
            var map = new Map(new MapSize(5, 5), new PlotPosition(5, 2)) { RangeIncrement = 2, RowIncrement = 3 };
            var calculator = new PlotPositionCalculator(map, new SubPlotInfo(new MapSize(3, 3), new PlotPosition(2, 1)) { RowIncrement = 2 });

            Assert.Equal(new PlotPosition(9, 5), calculator.GetPlotDisplayPosition(new PlotPosition(3, 2)));
            Assert.Equal(new PlotPosition(3, 2), calculator.GetPlotPhysicalPosition(new PlotPosition(9, 5)));
            Assert.Equal(new PlotPosition(3, 5), calculator.GetSubPlotDisplayPosition(new PlotPosition(2, 3)));
            Assert.Equal(new PlotPosition(2, 3), calculator.GetSubPlotPhysicalPosition(new PlotPosition(3, 5)));
            map.Type = Map.MapType.PlotId;
            Assert.Equal(new PlotPosition(3, 2), calculator.GetPlotDisplayPosition(new PlotPosition(3, 2)));
        }

        [Fact]
        public void ZeroIncrementCannotBeDividedBy()
        {
            var calculator = new PlotPositionCalculator(new Map { RangeIncrement = 0 }, null);
            Assert.Throws<DivideByZeroException>(() => calculator.GetPlotPhysicalPosition(new PlotPosition(1, 1)));
        }
    }
}
