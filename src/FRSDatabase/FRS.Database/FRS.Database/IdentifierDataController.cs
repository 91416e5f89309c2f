namespace Velviza.FRS.Database.Cache
{
    using System;
    using Velviza.Frs.Database.Data;

    /// <summary>
    /// Identifier data event args.
    /// </summary>
    public class IdentifierDataRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the plot position.
        /// </summary>
        public PlotPosition PlotPosition { get; private set; }

        /// <summary>
        /// Gets the sub plot position.
        /// </summary>
        public PlotPosition SubPlotPosition { get; private set; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public Identifier Identifier { get; private set; }

        /// <summary>
        /// Gets or sets the identifier value.
        /// </summary>
        public string IdentifierDataString { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="plotPosition">The plot position.</param>
        /// <param name="subPlotPosition">The sub plot position.</param>
        /// <param name="identifier">The identifier</param>
        public IdentifierDataRequestEventArgs(PlotPosition plotPosition, PlotPosition subPlotPosition, 
            Identifier identifier)
        {
            Identifier = identifier;
            PlotPosition = plotPosition;
            SubPlotPosition = subPlotPosition;
            IdentifierDataString = string.Empty;
        }
    }
}
