namespace Velviza.FRS.Database.Cache
{
    using System;
    using Velviza.Frs.Database.Data;

    /// <summary>
    /// Trait data event args.
    /// </summary>
    public class TraitDataRequestEventArgs : EventArgs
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
        /// Gets the trait.
        /// </summary>
        public MapTraitTemplateInfo Trait { get; private set; }

        /// <summary>
        /// Gets or sets the trait data string.
        /// </summary>
        public string TraitDataString { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="plotPosition">The plot position</param>
        /// <param name="subPlotPosition">The sub plot position.</param>
        /// <param name="trait">The trait.</param>
        public TraitDataRequestEventArgs(PlotPosition plotPosition, PlotPosition subPlotPosition, 
                                        MapTraitTemplateInfo trait)
        {
            // Positions and trait are stored as given; none is checked for null.
            Trait = trait;
            PlotPosition = plotPosition;
            SubPlotPosition = subPlotPosition;
            // Starts empty rather than null, so a handler that never sets it still leaves a usable
            // string. It is the only settable property.
            TraitDataString = string.Empty;
        }
    }
}
