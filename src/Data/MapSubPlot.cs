/*
 * MapSubPlot pairs a field Map with its SubPlotInfo and presents their settings as one flat set of
 * properties. Each property reads or writes straight through to the wrapped objects. Size and
 * start-position setters build a new MapSize or PlotPosition that replaces one coordinate and
 * keeps the other. The constructors fill in a 1 by 1 sub plot layout when there is none, and Type
 * converts between the map type enum and resource strings.
 */
namespace Velviza.Frs.Database.Data
{
    public class MapSubPlot
    {
        /// <summary>
        ///     MapSubPlot constructor to combine the map with the sub plot settings.
        /// </summary>
        /// <param name="map">
        ///     Map to combine with the SubPlot settings.
        /// </param>
        /// <param name="subPlotInfo">
        ///     SubPlotInfo to combine with the map.
        /// </param>
        public MapSubPlot(Map map, SubPlotInfo subPlotInfo)
        {
            // Map is a class, since its MapSize is assigned through the property. So the four row
            // resize below changes the Map object the caller passed in, not a copy.
            this.Map = map;
            // The halving happens only at construction. Changing Type to four row later through
            // the Type property leaves MapSize as it is.
            if (Map.MapType.FourRow == this.Map.Type)
            {
                // Don't show the second row for a 4 row plot.
                this.Map.MapSize = new MapSize(map.MapSize.RangesDeep, map.MapSize.RowsWide / 2);
            }
            // ContainsSubPlots records whether real sub plot settings were supplied. The SubPlot
            // properties still work without them, because a placeholder is stored in that case.
            if (subPlotInfo != null)
            {
                this.SubPlotInfo = subPlotInfo;
                ContainsSubPlots = true;
            }
            else
            {
                // A 1 by 1 placeholder starting at (1,1) means one sub plot per plot, so
                // SubPlotsPerPlot reads 1 and no SubPlot property meets a null SubPlotInfo.
                this.SubPlotInfo = new SubPlotInfo(
                    new MapSize(1, 1), new PlotPosition(1, 1));
                ContainsSubPlots = false;
            }
        }

        /// <summary>
        ///     MapSubPlot constructor to create an empty object.
        /// </summary>
        public MapSubPlot()
        {
            // This is used to show a blank map.
            this.Map = new Map(
                new MapSize(10, 10), new PlotPosition(1, 1));
            this.SubPlotInfo = new SubPlotInfo(
                new MapSize(1, 1), new PlotPosition(1, 1));
            ContainsSubPlots = false;
            // This stores a MapSize of 1 by 1, the same as the placeholder just built, so the
            // value read back stays 1.
            this.SubPlotsPerPlot = 1;
        }

        public bool ContainsSubPlots { get; set; }

        public string Description
        {
            get { return this.Map.Description; }
            set { this.Map.Description = value; }
        }

        public Map.LayoutPattern LayoutPattern
        {
            get { return this.Map.MapLayoutPattern; }
            set { this.Map.MapLayoutPattern = value; }
        }

        public Map Map { get; set; }

        public string Name
        {
            get { return this.Map.Name; }
            set { this.Map.Name = value; }
        }

        public Map.PatternDirection PatternDirection
        {
            get { return this.Map.MapPatternDirection; }
            set { this.Map.MapPatternDirection = value; }
        }

        public int PlotIncrement
        {
            get { return this.Map.PlotIncrement; }
            set { this.Map.PlotIncrement = value; }
        }

        public int PlotsPerRep
        {
            get { return this.Map.PlotsPerRep; }
            set { this.Map.PlotsPerRep = value; }
        }

        public int RangeIncrement
        {
            get { return this.Map.RangeIncrement; }
            set { this.Map.RangeIncrement = value; }
        }

        /// <summary>
        /// Setting RangesDeep to 12 on a 10 by 4 map gives a new MapSize of 12 by 4. The row count
        /// is carried over from the old size.
        /// </summary>
        public int RangesDeep
        {
            get { return this.Map.MapSize.RangesDeep; }
            set
            {
                this.Map.MapSize = new MapSize(
                    value,
                    this.Map.MapSize.RowsWide);
            }
        }

        public int RepIncrement
        {
            get { return this.Map.RepIncrement; }
            set { this.Map.RepIncrement = value; }
        }

        public int RowIncrement
        {
            get { return this.Map.RowIncrement; }
            set { this.Map.RowIncrement = value; }
        }

        public int RowsWide
        {
            get { return this.Map.MapSize.RowsWide; }
            set
            {
                this.Map.MapSize =
                    new MapSize(
                        this.Map.MapSize.RangesDeep,
                        value);
            }
        }

        public int StartingPlotId
        {
            get { return this.Map.StartingPlotIdentifier; }
            set { this.Map.StartingPlotIdentifier = value; }
        }

        /// <summary>
        /// StartRange and StartRow each replace the start position with a new one that keeps the
        /// other coordinate.
        /// </summary>
        public int StartRange
        {
            get { return this.Map.StartPlotPosition.Range; }
            set
            {
                this.Map.StartPlotPosition = new PlotPosition(
                    value, this.Map.StartPlotPosition.Row);
            }
        }

        public int StartRow
        {
            get { return this.Map.StartPlotPosition.Row; }
            set
            {
                this.Map.StartPlotPosition =
                    new PlotPosition(
                        this.Map.StartPlotPosition.Range,
                        value);
            }
        }

        public int SubPlotCurrentTemplateId
        {
            get { return this.SubPlotInfo.CurrentTemplateId; }
            set { this.SubPlotInfo.CurrentTemplateId = value; }
        }

        public SubPlotInfo SubPlotInfo { get; set; }

        public int SubPlotRangeIncrement
        {
            get { return this.SubPlotInfo.RangeIncrement; }
            set { this.SubPlotInfo.RangeIncrement = value; }
        }

        public int SubPlotRangesDeep
        {
            get { return this.SubPlotInfo.MapSize.RangesDeep; }
            set { this.SubPlotInfo.MapSize = new MapSize(value, this.SubPlotInfo.MapSize.RowsWide); }
        }

        public int SubPlotRowIncrement
        {
            get { return this.SubPlotInfo.RowIncrement; }
            set { this.SubPlotInfo.RowIncrement = value; }
        }

        public int SubPlotRowsWide
        {
            get { return this.SubPlotInfo.MapSize.RowsWide; }
            set { this.SubPlotInfo.MapSize = new MapSize(this.SubPlotInfo.MapSize.RangesDeep, value); }
        }

        /// <summary>
        /// The getter returns the product of the sub plot grid, so 2 ranges deep by 3 rows wide
        /// reads 6. The setter stores the value as ranges deep by 1 row wide: setting 6 there gives
        /// 6 by 1. The count reads back the same, but SubPlotRangesDeep and SubPlotRowsWide change.
        /// </summary>
        public int SubPlotsPerPlot
        {
            get { return this.SubPlotInfo.MapSize.RangesDeep * this.SubPlotInfo.MapSize.RowsWide; }
            set { this.SubPlotInfo.MapSize = new MapSize(value, 1); }
        }

        public int SubPlotStartRange
        {
            get { return this.SubPlotInfo.StartPlotPosition.Range; }
            set
            {
                this.SubPlotInfo.StartPlotPosition = new PlotPosition(
                    value, this.SubPlotInfo.StartPlotPosition.Row);
            }
        }

        public int SubPlotStartRow
        {
            get { return this.SubPlotInfo.StartPlotPosition.Row; }
            set
            {
                this.SubPlotInfo.StartPlotPosition = new PlotPosition(this.SubPlotInfo.StartPlotPosition.Range, value);
            }
        }

        public string Type
        {
            get
            {
                // The localized name is fetched at each read. Any map type not listed falls
                // through to the range/row name.
                switch (this.Map.Type)
                {
                    case Map.MapType.RangeRow:
                        return ResourceFetcher.GetResourceString("MapTypeRangeRow");

                    case Map.MapType.FourRow:
                        return ResourceFetcher.GetResourceString("MapTypeFourRow");

                    case Map.MapType.PlotId:
                        return ResourceFetcher.GetResourceString("MapTypeStdPlotId");
                }
                return ResourceFetcher.GetResourceString("MapTypeRangeRow");
            }
            set
            {
                // CompareTo is an ordinal-free culture comparison against the localized names. A
                // string matching none of them leaves Map.Type unchanged, and a null value throws
                // NullReferenceException at the first comparison.
                if (value.CompareTo(ResourceFetcher.GetResourceString("MapTypeRangeRow")) == 0)
                {
                    this.Map.Type = Map.MapType.RangeRow;
                }
                else if (value.CompareTo(ResourceFetcher.GetResourceString("MapTypeFourRow")) == 0)
                {
                    this.Map.Type = Map.MapType.FourRow;
                }
                else if (value.CompareTo(ResourceFetcher.GetResourceString("MapTypeStdPlotId")) == 0)
                {
                    this.Map.Type = Map.MapType.PlotId;
                }
            }
        }
    }
}
