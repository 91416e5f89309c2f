using System;
using System.Collections.Generic;
using Velviza.FRS.Base.Exceptions;
using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// Provides a mechanism to convert physical trial position to a display position in many different way any map.
    /// </summary>
    public class PlotPositionCalculator
    {
        private readonly Map _map;
        private readonly SubPlotInfo _subPlotInfo;
        private readonly Dictionary<int, PlotPosition> _stdPlotIdToPlotPositionList;
        /// <summary>
        /// Constructs a new instance of Velviza.FRS.Database.Cache.PlotPositionCalculator.
        /// </summary>
        /// <param name="map">The <see cref="Map"/> object.</param>
        /// <param name="subPlotInfo">The <see cref="SubPlotInfo"/> object.</param>
        public PlotPositionCalculator(Map map, SubPlotInfo subPlotInfo)
        {
            this._map = map;
            this._subPlotInfo = subPlotInfo;

            // This will keep a reference of the plot position for each standard plot id.
            // This will be used to speed up the process.
            this._stdPlotIdToPlotPositionList = new Dictionary<int, PlotPosition>();
        }

        /// <summary>
        /// Gets the display position of a plot.
        /// </summary>
        /// <param name="physicalPosition">The physical position of a plot in the trial.</param>
        /// <returns>The display position of a plot in the trial.</returns>
        public PlotPosition GetPlotDisplayPosition(PlotPosition physicalPosition)
        {
            int range, row;
            switch(_map.Type)
            {
                case Map.MapType.RangeRow:
                case Map.MapType.FourRow:
                    // Physical positions are 1-based. With start range 101, RangeIncrement 2 and
                    // physical range 3, the display range is 101 + 2 * 2 = 105. Other map types
                    // show the physical position unchanged.
                    range = _map.StartPlotPosition.Range + ((physicalPosition.Range - 1) * _map.RangeIncrement);
                    row = _map.StartPlotPosition.Row + ((physicalPosition.Row - 1) * _map.RowIncrement);
                    break;
                default:
                    range = physicalPosition.Range;
                    row = physicalPosition.Row;
                    break;
            }
            return new PlotPosition(range, row);
        }

        /// <summary>
        /// Gets the display position of a subplot.
        /// </summary>
        /// <param name="physicalPosition">The physical position of a subplot in the trial.</param>
        /// <returns>The display position of a subplot in the trial.</returns>
        public PlotPosition GetSubPlotDisplayPosition(PlotPosition physicalPosition)
        {
            // Always uses the sub plot start and increments, whatever the map type.
            var range = _subPlotInfo.StartPlotPosition.Range + ((physicalPosition.Range - 1) * _subPlotInfo.RangeIncrement);
            var row = _subPlotInfo.StartPlotPosition.Row + ((physicalPosition.Row - 1) * _subPlotInfo.RowIncrement);
            return new PlotPosition(range, row);
        }

        /// <summary>
        /// Gets the physical position of a plot based on the given display position of a plot.
        /// </summary>
        /// <param name="displayPosition">The display position of a plot.</param>
        /// <returns>The physical position of a plot in the trial.</returns>
        public PlotPosition GetPlotPhysicalPosition(PlotPosition displayPosition)
        {
            // Only these two map types use a start and increments. Others return the display
            // position unchanged and check no increment.
            if(_map.Type != Map.MapType.RangeRow && _map.Type != Map.MapType.FourRow)
                return new PlotPosition(displayPosition.Range, displayPosition.Row);

            if(_map.RangeIncrement == 0)
                throw new DivideByZeroException("Map Range Inrement can not be zero.");

            // Inverse of GetPlotDisplayPosition: (105 - 101 + 2) / 2 = 3. Integer division
            // truncates toward zero, so a display value between steps maps to the lower position
            // and one just below the start gives 0.
            var range = (displayPosition.Range - _map.StartPlotPosition.Range +
                        _map.RangeIncrement) / _map.RangeIncrement;
            if(_map.RowIncrement == 0)
                throw new DivideByZeroException("Map Row Increment can not be zero.");

            var row = (displayPosition.Row - _map.StartPlotPosition.Row +
                       _map.RowIncrement) / _map.RowIncrement;
            return new PlotPosition(range, row);
        }

        /// <summary>
        /// Gets the physical position of a subplot based on the given display position of a plot.
        /// </summary>
        /// <param name="displayPosition">The display position of a plot.</param>
        /// <returns>The physical position of a subplot in the trial.</returns>
        public PlotPosition GetSubPlotPhysicalPosition(PlotPosition displayPosition)
        {
            if(_subPlotInfo.RangeIncrement == 0)
                throw new DivideByZeroException("Subplot Range Inrement can not be zero.");

            // The same inverse using the sub plot start and increments; a zero increment throws
            // before dividing.
            var range = (displayPosition.Range - _subPlotInfo.StartPlotPosition.Range +
                         _subPlotInfo.RangeIncrement)/_subPlotInfo.RangeIncrement;
            if(_subPlotInfo.RowIncrement == 0)
                throw new DivideByZeroException("Subplot Row Increment can not be zero.");

            var row = (displayPosition.Row - _subPlotInfo.StartPlotPosition.Row +
                       _subPlotInfo.RowIncrement)/_subPlotInfo.RowIncrement;
            return new PlotPosition(range, row);
        }

        /// <summary>
        /// Gets the standard plot id of a plot based on the given physitcal position of a plot.
        /// </summary>
        /// <param name="physicalPosition">The physical position of a plot.</param>
        /// <returns>The standard plot Id of a plot in the trial.</returns>
        public int GetStandardPlotId(PlotPosition physicalPosition)
        {
            // The standard id of a plot relative to the preceeding plots will be counted 
            // sequentially based on the map layout pattern and map patterm direction.
            // We will use the row, range, and etc. to compute for the standard plot id.
            var relativeId = 0;
            // relativeId is the 1-based order of the plot along the layout. An unlisted pattern or
            // direction leaves it 0.
            switch(_map.MapLayoutPattern)
            {
                case Map.LayoutPattern.Serpentine:
                    switch (_map.MapPatternDirection)
                    {
                        case Map.PatternDirection.Horizontal:
                            // SD: Horizontal: 
                            // Relative ID = RowsWide * ((Range - 1) / 1) + (RowsWide - Row) + (Range - 1) % 1 + 1
                            // if (Range - 1) is odd.
                            // Relative ID = RowsWide * ((Range - 1) / 1) + (Row - 1) + (Range - 1) % 1 + 1
                            // if (Range - 1) is even.
                            int zeroBasedRange = physicalPosition.Range - 1;
                            // In C# % keeps the sign, so a Range of 0 or less gives 0 or -1 and is
                            // treated as even. Positions are expected to start at 1.
                            if (zeroBasedRange % 2 == 1)
                            {
                                // x / 1 is x and x % 1 is 0, so this is RowsWide * (Range - 1) +
                                // (RowsWide - Row) + 1, and odd zero-based ranges run backwards.
                                // With RowsWide 4, range 1 row 4 is 4, range 2 row 4 is 5, and
                                // range 2 row 1 is 8.
                                relativeId = _map.MapSize.RowsWide * ((physicalPosition.Range - 1) / 1) +
                                     (_map.MapSize.RowsWide - physicalPosition.Row) + (physicalPosition.Range - 1) % 1 + 1;
                            }
                            else
                            {
                                relativeId = _map.MapSize.RowsWide * ((physicalPosition.Range - 1) / 1) +
                                     (physicalPosition.Row - 1) + (physicalPosition.Range - 1) % 1 + 1;
                            }
                            break;
                        case Map.PatternDirection.Vertical:
                            // SD: Vertical:
                            // Relative ID = RangesDeep * ((Row - 1) / 1) + (RangesDeep - Range) + (Row - 1) % 1 + 1
                            // if (Row - 1) is odd.
                            // Relative ID = RangesDeep * ((Row - 1) / 1) + (Range - 1) + (Row - 1) % 1 + 1
                            // if (Row - 1) is even                              
                            int zeroBasedRow = physicalPosition.Row - 1;
                            // The same serpentine rule by rows: odd zero-based rows count ranges
                            // down from RangesDeep.
                            if (zeroBasedRow % 2 == 1)
                            {
                                relativeId = _map.MapSize.RangesDeep * ((physicalPosition.Row - 1) / 1) +
                                     (_map.MapSize.RangesDeep - physicalPosition.Range) + (physicalPosition.Row - 1) % 1 + 1;
                            }
                            else
                            {
                                relativeId = _map.MapSize.RangesDeep * ((physicalPosition.Row - 1) / 1) +
                                     (physicalPosition.Range - 1) + (physicalPosition.Row - 1) % 1 + 1;
                            }
                            break;
                    }
                    break;
                case Map.LayoutPattern.Sequential:
                    switch (_map.MapPatternDirection)
                    {
                        // Reduces to RowsWide * (Range - 1) + Row, with every range counted in the
                        // same direction.
                        case Map.PatternDirection.Horizontal:
                            // SD: Horizontal:
                            // Relative ID = RowsWide * ((Range - 1) / 1) + (Row - 1) + (Range - 1) % 1 + 1
                            relativeId = _map.MapSize.RowsWide * ((physicalPosition.Range - 1) / 1) +
                                 (physicalPosition.Row - 1) + (physicalPosition.Range - 1) % 1 + 1;
                           
                            break;
                        // Reduces to RangesDeep * (Row - 1) + Range.
                        case Map.PatternDirection.Vertical:
                            // SD: Vertical:
                            // Relative ID = RangesDeep * ((Row - 1) / 1) + (Range - 1) + (Row - 1) % 1 + 1
                            relativeId = _map.MapSize.RangesDeep * ((physicalPosition.Row - 1) / 1) +
                                 (physicalPosition.Range - 1) + (physicalPosition.Row - 1) % 1 + 1;
                           
                            break;
                    }
                    break;
            }
            
            // The standard id will be computed based on the starting plot standard id,
            // repetition increment, plot increment, and plots per reps.
            int repId = _map.StartingPlotIdentifier / _map.RepIncrement;
            int remainder = _map.StartingPlotIdentifier % _map.RepIncrement;
            // displayRep is relativeId / PlotsPerRep rounded up. displayPlot is the 1-based place
            // within that rep.
            var displayRep = (relativeId + (_map.PlotsPerRep - 1)) / _map.PlotsPerRep;
            var displayPlot = relativeId - ((displayRep - 1) * _map.PlotsPerRep);
            int standardId = ((repId + (displayRep - 1)) * _map.RepIncrement) + 
                (remainder + ((displayPlot - 1) * _map.PlotIncrement));
            return standardId;
        }      

        /// <summary>
        /// Gets the physical position of a plot based on the given standard plot id of a plot.
        /// </summary>
        /// <param name="standardPlotId">The standard plot Id of a plot.</param>
        /// <returns>The physical position of a plot in the trial.</returns>
        public PlotPosition GetPlotPhysicalPosition(int standardPlotId)
        {
            // The standard plot Id from a database is sequentially based on the map
            // layout pattern and map pattern direction.
            // Getting the physical position of a plot does roughly opposite of getting
            // computing for the standard plot id. 

            // Check if the standardPlotId has been computed before.
            // If true, get the PlotPosition that matches the standard plot ID
            // from _stdPlotIdToPlotPositionList.
            // Else we compute for the PlotPosition of the standard plot ID.
            if (_stdPlotIdToPlotPositionList != null && _stdPlotIdToPlotPositionList.ContainsKey(standardPlotId))
            {
                // The lookup is filled as a side effect of the range and row scans below with
                // every id they compute, so later calls for nearby ids return without searching.
                return _stdPlotIdToPlotPositionList[standardPlotId];
            }

            // We first need to determine the PlotInRep of a plot.
            // PlotInRep == Plot corresponding to its position within the replication.
            // (Standard Plot Id % Rep Increment) / Plot Increment
            int plotInRep = standardPlotId % _map.RepIncrement / _map.PlotIncrement;

            // There is no 0 value for position, it should be at least 1.
            if (plotInRep <= 0)
            {
                // % and / bind left to right, so plotInRep is (id % RepIncrement) / PlotIncrement;
                // for 2005 that is 5. A result of 0, as for an exact multiple of RepIncrement, is
                // raised to 1.
                plotInRep = 1;
            }

            // Reverses GetStandardPlotId. For 2005, seedsRemainder is 2000, rep is 2 and
            // rowOrRange is 5 - (20 - 40) = 25, the relativeId it came from. The result is only a
            // guess, and the search below checks neighbouring ranges or rows around it.
            int seedsRemainder = standardPlotId - (plotInRep * _map.PlotIncrement);

            // We then determine the Rep of the plot.
            int rep = seedsRemainder / _map.RepIncrement;

            // The sequential position of the plot in the map:
            // (PlotsPerRep * rep) - (PlotsPerRep - plotInRep)
            int rowOrRange = plotInRep - (_map.PlotsPerRep - (_map.PlotsPerRep * rep));

            // Returned unchanged as (1, 1) when the direction or layout matches no case.
            PlotPosition newPhysicalPosition = new PlotPosition(1, 1);

            switch (_map.MapPatternDirection)
            {
                case Map.PatternDirection.Horizontal:                    

                    switch (_map.MapLayoutPattern)
                    {
                        case Map.LayoutPattern.Sequential:
                        case Map.LayoutPattern.Serpentine:
                            // This is the first approximate to be made. We get the approximation by dividing the position by rows wide.
                            // We add 1 to the approximation when there is a remainder.
                            var displayCount = rowOrRange / _map.MapSize.RowsWide;
                            if(rowOrRange % _map.MapSize.RowsWide != 0)
                                displayCount++;
                            if (displayCount <= 0)
                                displayCount = 1;
                            
                            // Find plot position.
                            if(!FindPlotPositionInRange(standardPlotId, displayCount, ref newPhysicalPosition))
                            {
                                // When the guess misses, the search tries the guess + 1, then the
                                // guess - 1 (or 3 when the guess was 1), then a full scan.
                                if(displayCount >= 1 && displayCount < _map.MapSize.RangesDeep)
                                {
                                    // Look at the next range first.
                                    displayCount++;
                                    if (!FindPlotPositionInRange(standardPlotId, displayCount, ref newPhysicalPosition))
                                    {
                                        // Move one more range up when the first look was at 1,
                                        // otherwise look at the preceeding range.
                                        if (displayCount == 2)
                                            displayCount++;
                                        else
                                            displayCount -= 2;

                                        if (!FindPlotPositionInRange(standardPlotId, displayCount, ref newPhysicalPosition))
                                        {
                                            // A guess of 1 means ranges 1, 2 and 3 were tried, so
                                            // the scan resumes at 4.
                                            if (displayCount == 1)
                                            {
                                                // then move up to the next ranges
                                                displayCount += 3;
                                                var found = false;
                                                for (; !found && displayCount <= _map.MapSize.RangesDeep; displayCount++)
                                                {
                                                    found = FindPlotPositionInRange(standardPlotId, displayCount, ref newPhysicalPosition);
                                                }
                                                if (!found)
                                                {
                                                    // Thrown once every range up to RangesDeep has
                                                    // failed to match.
                                                    throw new PositionNotFoundException("Standard plot Id not found in _map.");
                                                }
                                            }
                                            else
                                            {
                                                // start again from the beginning, skipping the ranges already looked at.
                                                var pastDisplayCount = displayCount;
                                                // The restart from 1 skips only the range held in
                                                // pastDisplayCount; the guess and the range after it
                                                // are scanned again.
                                                displayCount = 1;
                                                var found = false;
                                                while (!found && displayCount <= _map.MapSize.RangesDeep)
                                                {
                                                    found = FindPlotPositionInRange(standardPlotId, displayCount, ref newPhysicalPosition);
                                                    if (displayCount + 1 == pastDisplayCount)
                                                        displayCount += 2;
                                                    else
                                                        displayCount++;
                                                }
                                                if (!found)
                                                {
                                                    throw new PositionNotFoundException("Standard plot Id not found in _map.");
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // start with the preceeding location.
                                    displayCount--;
                                    // The guess was the last range or beyond it, so only lower
                                    // ranges are searched from here.
                                    if (!FindPlotPositionInRange(standardPlotId, displayCount, ref newPhysicalPosition))
                                    {
                                        // then loop through until you find the plot (go down)
                                        displayCount--;
                                        var found = false;
                                        while (!found && displayCount >= 1)
                                        {
                                            found = FindPlotPositionInRange(standardPlotId, displayCount, ref newPhysicalPosition);
                                            if (!found)
                                            {
                                                displayCount--;
                                            }
                                        }
                                        if (!found)
                                        {
                                            throw new PositionNotFoundException("Standard plot Id not found in _map.");
                                        }
                                    }
                                }
                            }
                            break;
                    }

                    break;
                case Map.PatternDirection.Vertical:
                    switch (_map.MapLayoutPattern)
                    {
                        case Map.LayoutPattern.Sequential:
                        case Map.LayoutPattern.Serpentine:
                            // Mirrors the horizontal search with rows in place of ranges. The
                            // guess is rowOrRange / RangesDeep rounded up, and the forward search
                            // is bounded by RowsWide.
                            var displayCount = rowOrRange / _map.MapSize.RangesDeep;
                            if(rowOrRange % _map.MapSize.RangesDeep != 0)
                                displayCount++;
                            if (displayCount <= 0)
                                displayCount = 1;

                            if(!FindPlotPositionInRow(standardPlotId, displayCount, ref newPhysicalPosition))
                            {
                                if (displayCount >= 1 && displayCount < _map.MapSize.RowsWide)
                                {
                                    // Look at the next row first.
                                    displayCount++;
                                    if (!FindPlotPositionInRow(standardPlotId, displayCount, ref newPhysicalPosition))
                                    {
                                        // Move one more row up when the first look was at 1,
                                        // otherwise look at the preceeding row.
                                        if (displayCount == 2)
                                            displayCount++;
                                        else
                                            displayCount -= 2;

                                        if (!FindPlotPositionInRow(standardPlotId, displayCount, ref newPhysicalPosition))
                                        {
                                            if (displayCount == 1)
                                            {
                                                // then move up to the next rows
                                                displayCount += 3;
                                                var found = false;
                                                for (; !found && displayCount <= _map.MapSize.RowsWide; displayCount++)
                                                {
                                                    found = FindPlotPositionInRow(standardPlotId, displayCount,
                                                        ref newPhysicalPosition);
                                                }
                                                if (!found)
                                                {
                                                    throw new PositionNotFoundException("Standard plot Id not found in _map.");
                                                }
                                            }
                                            else
                                            {
                                                // start again from the beginning, skipping the rows already looked at.
                                                var pastDisplayCount = displayCount;
                                                displayCount = 1;
                                                var found = false;
                                                while (!found && displayCount <= _map.MapSize.RowsWide)
                                                {
                                                    found = FindPlotPositionInRow(standardPlotId, displayCount, ref newPhysicalPosition);
                                                    if (displayCount + 1 == pastDisplayCount)
                                                        displayCount += 2;
                                                    else
                                                        displayCount++;
                                                }
                                                if (!found)
                                                {
                                                    throw new PositionNotFoundException("Standard plot Id not found in _map.");
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // start with the preceeding location.
                                    displayCount--;
                                    if (!FindPlotPositionInRow(standardPlotId, displayCount, ref newPhysicalPosition))
                                    {
                                        //then loop through until you find the plot (go down)
                                        displayCount--;
                                        var found = false;
                                        while (!found && displayCount >= 1)
                                        {
                                            found = FindPlotPositionInRow(standardPlotId, displayCount, ref newPhysicalPosition);
                                            if (!found)
                                            {
                                                displayCount--;
                                            }
                                        }
                                        if (!found)
                                        {
                                            throw new PositionNotFoundException("Standard plot Id not found in _map.");
                                        }
                                    }
                                }
                            }
                            break;
                    }
                    break;
            }

            return newPhysicalPosition;
        }

        /// <summary>
        /// Computes the standard id of each row in the given range until one matches, adding each
        /// id to the lookup. A duplicate id makes Add throw ArgumentException, which is swallowed,
        /// so the first position stored for an id is kept. Rows after the match are not computed,
        /// and the range is not checked against RangesDeep.
        /// </summary>
        private bool FindPlotPositionInRange(int standardPlotId, int range, ref PlotPosition foundPlotPosition)
        {
            for(var row = 1; row <= _map.MapSize.RowsWide; row++)
            {
                var tempPlotPosition = new PlotPosition(range, row);
                var tempStdPlotId = GetStandardPlotId(tempPlotPosition);
                try
                {
                    _stdPlotIdToPlotPositionList.Add(tempStdPlotId, tempPlotPosition);
                }
                catch (ArgumentException)
                {
                }

                if (tempStdPlotId == standardPlotId)
                {
                    foundPlotPosition = tempPlotPosition;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This function tries to find the given standard plot id in the given row.
        /// </summary>
        /// <param name="standardPlotId">The standard plot identifier.</param>
        /// <param name="row">The row where we will search for the standard plot identifier.</param>
        /// <param name="foundPlotPosition">This variable will hold the physical position of the plot, when the standard plot id is found.</param>
        /// <returns>True when the given standard plot is found. False otherwise.</returns>
        private bool FindPlotPositionInRow(int standardPlotId, int row, ref PlotPosition foundPlotPosition)
        {
            // Walks ranges 1 to RangesDeep within one row, with the same caching and duplicate
            // rules as FindPlotPositionInRange.
            for (var range = 1; range <= _map.MapSize.RangesDeep; range++)
            {
                var tempPlotPosition = new PlotPosition(range, row);
                var tempStdPlotId = GetStandardPlotId(tempPlotPosition);
                try
                {
                    _stdPlotIdToPlotPositionList.Add(tempStdPlotId, tempPlotPosition);
                }
                catch (ArgumentException)
                {
                }

                if (tempStdPlotId == standardPlotId)
                {
                    foundPlotPosition = tempPlotPosition;
                    return true;
                }
            }
            return false;
        }
    }
}
