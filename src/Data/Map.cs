using System.Data.SqlTypes;

namespace Velviza.Frs.Database.Data
{
    /// <summary>
    /// The settings of a map, as stored in the map database's Map table.
    /// </summary>
    public class Map
    {
        /// <summary>
        /// The kinds of map.
        /// </summary>
        public enum MapType { RangeRow, FourRow, PlotId }

        /// <summary>
        /// The patterns in which plots are numbered.
        /// </summary>
        public enum LayoutPattern { Serpentine, Sequential }

        /// <summary>
        /// The directions in which plots are numbered.
        /// </summary>
        public enum PatternDirection { Horizontal, Vertical }

        /// <summary>
        /// Initializes a new instance of the <see cref="Map"/> class with a one plot map starting at 1, 1.
        /// </summary>
        public Map()
            : this(new MapSize(1, 1), new PlotPosition(1, 1))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Map"/> class.
        /// </summary>
        /// <param name="mapSize">The ranges and rows of the map.</param>
        /// <param name="startPlotPosition">The range and row of the first plot.</param>
        public Map(MapSize mapSize, PlotPosition startPlotPosition)
        {
            // Type, MapLayoutPattern and MapPatternDirection are not set here, so they start as
            // RangeRow, Serpentine and Horizontal, the first members of their enums. Name,
            // Description, ActivationCode and RegistrationNumber stay null.
            MapSize = mapSize;
            StartPlotPosition = startPlotPosition;
            // Reasonable defaults
            RowIncrement = 1;
            // Every increment starts at 1. With StartingPlotIdentifier 1 and PlotIncrement 1,
            // neighbouring plots get standard ids 1, 2, 3 and so on.
            RangeIncrement = 1;
            // One plot per rep until the caller sets a real rep size.
            PlotsPerRep = 1;
            StartingPlotIdentifier = 1;
            RepIncrement = 1;
            PlotIncrement = 1;
            // The corner coordinates and plot dimensions are explicitly SqlDouble.Null, not 0, so
            // geometry that was never entered stays distinguishable from a real zero. Arithmetic
            // on a Null SqlDouble gives Null, so check IsNull before using these values.
            BaseLeftLatitude = SqlDouble.Null;
            BaseLeftLongitude = SqlDouble.Null;
            BaseRightLatitude = SqlDouble.Null;
            BaseRightLongitude = SqlDouble.Null;
            PlotWidth = SqlDouble.Null;
            PlotDepth = SqlDouble.Null;
            AlleyDepth = SqlDouble.Null;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the name of the map.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the map.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the type of the map.
        /// </summary>
        public MapType Type { get; set; }

        /// <summary>
        /// Gets or sets the ranges and rows of the map.
        /// </summary>
        public MapSize MapSize { get; set; }

        /// <summary>
        /// Gets or sets the range and row of the first plot.
        /// </summary>
        public PlotPosition StartPlotPosition { get; set; }

        /// <summary>
        /// Gets or sets the difference in rows between two plots.
        /// </summary>
        public int RowIncrement { get; set; }

        /// <summary>
        /// Gets or sets the difference in ranges between two plots.
        /// </summary>
        public int RangeIncrement { get; set; }

        /// <summary>
        /// Gets or sets the number of plots in a rep.
        /// </summary>
        public int PlotsPerRep { get; set; }

        /// <summary>
        /// Gets or sets the standard plot id of the first plot.
        /// </summary>
        public int StartingPlotIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the difference in standard plot id between two reps.
        /// </summary>
        public int RepIncrement { get; set; }

        /// <summary>
        /// Gets or sets the difference in standard plot id between two plots.
        /// </summary>
        public int PlotIncrement { get; set; }

        /// <summary>
        /// Gets or sets the pattern in which plots are numbered.
        /// </summary>
        public LayoutPattern MapLayoutPattern { get; set; }

        /// <summary>
        /// Gets or sets the direction in which plots are numbered.
        /// </summary>
        public PatternDirection MapPatternDirection { get; set; }

        /// <summary>
        /// Gets or sets the latitude of the base left corner.
        /// </summary>
        public SqlDouble BaseLeftLatitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude of the base left corner.
        /// </summary>
        public SqlDouble BaseLeftLongitude { get; set; }

        /// <summary>
        /// Gets or sets the latitude of the base right corner.
        /// </summary>
        public SqlDouble BaseRightLatitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude of the base right corner.
        /// </summary>
        public SqlDouble BaseRightLongitude { get; set; }

        /// <summary>
        /// Gets or sets the width of a plot.
        /// </summary>
        public SqlDouble PlotWidth { get; set; }

        /// <summary>
        /// Gets or sets the depth of a plot.
        /// </summary>
        public SqlDouble PlotDepth { get; set; }

        /// <summary>
        /// Gets or sets the depth of an alley.
        /// </summary>
        public SqlDouble AlleyDepth { get; set; }

        /// <summary>
        /// Gets or sets the activation code of the map.
        /// </summary>
        public string ActivationCode { get; set; }

        /// <summary>
        /// Gets or sets the registration number of the map.
        /// </summary>
        public string RegistrationNumber { get; set; }

        #endregion
    }
}
