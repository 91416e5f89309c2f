using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
    /// <summary>
    /// A class for sub-plot layout details
    /// </summary>
    public class SubPlotInfo
    {
        // Reasonable defaults
        private int _rangeIncrement = 1;
        /// <summary>
        /// Both increments start at 1 because the setters reject zero. A default of 0 would be a
        /// value no caller could assign.
        /// </summary>
        private int _rowIncrement = 1;

        /// <summary>
        /// Gets or sets the sub plot information identifier.
        /// </summary>
        /// <value>
        /// The sub plot information identifier.
        /// </value>
        public int SubPlotInfoId { get; set; }

        /// <summary>
        ///  Gets or sets the MapSize for a specific sub-plot
        /// </summary>
        /// <value>The size of the map.</value>
        public MapSize MapSize { get; set; }

        /// <summary>
        /// Gets or sets the start Range/Row of the sub-grid within the plot.
        /// </summary>
        /// <value>
        /// The start plot position.
        /// </value>
        public PlotPosition StartPlotPosition { get; set; }

        /// <summary>
        /// Gets or sets the difference in Range between each sub-plot in the sub-grid
        /// </summary>
        /// <value>
        /// The range increment.
        /// </value>
        public int RangeIncrement
        {
            get { return _rangeIncrement; }
            set
            {
                // Zero or negative steps throw a MapException before the field is written, so the
                // previous value survives.
                if ((value <= 0))
                {
                    throw new MapException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
                }
                _rangeIncrement = value;
            }
        }

        /// <summary>
        /// Gets or sets the difference in Rows between each sub-plot in the sub-grid
        /// </summary>
        /// <value>
        /// The row increment.
        /// </value>
        public int RowIncrement
        {
            get { return _rowIncrement; }
            set
            {
                // Same rule as RangeIncrement: a row step must be at least 1.
                if ((value <= 0))
                {
                    throw new MapException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
                }
                _rowIncrement = value;
            }
        }

        /// <summary>
        /// Gets or sets the current template identifier.
        /// </summary>
        /// <value>
        /// The current template identifier.
        /// </value>
        public int CurrentTemplateId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubPlotInfo"/> class.
        /// </summary>
        /// 
        public SubPlotInfo()
        {
            // The parameterless form describes a single-cell sub-grid at position (1, 1), with
            // both increments left at 1.
            MapSize = new MapSize(1, 1);
            StartPlotPosition = new PlotPosition(1, 1);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubPlotInfo"/> class.
        /// </summary>
        /// <param name="mapSize">MapSize of sub-grid</param>
        /// <param name="startPlotPosition">Range/Row of first sub-plot</param>
        public SubPlotInfo(MapSize mapSize, PlotPosition startPlotPosition)
        {
            // Size and start are stored as passed, and the increments keep their default of 1.
            MapSize = mapSize;
            StartPlotPosition = startPlotPosition;
        }

    }
}
