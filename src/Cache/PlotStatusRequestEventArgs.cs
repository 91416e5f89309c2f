using System;
using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache {
    /// <summary>
    /// Represents the <see cref="EventArgs"/> that will be passed to the <see cref="PlotStatusHandler"/> method
    /// when the <see cref="Plot.Status"/> needs to be checked for a specific <see cref="PlotPosition"/>.
    /// </summary>
    public class PlotStatusRequestEventArgs : EventArgs {
        /// <summary>
        /// Creates an instance of the <see cref="PlotStatusRequestEventArgs"/>.
        /// </summary>
        /// <param name="plotPosition">The position on the map that needs to be checked.</param>
        public PlotStatusRequestEventArgs ( PlotPosition plotPosition ) {
            // Set only here, because the private setter stops handlers from pointing the lookup at
            // another position.
            PlotPosition = plotPosition;
            // Defaults to Active, so a handler that never sets PlotStatus leaves the plot active.
            // OutOfSubMap and HasData stay false unless a handler sets them.
            PlotStatus = Plot.Status.Active;
        }

        /// <summary>
        /// Gets the plot position to look up. This position will be within the sub map if one is being used.
        /// </summary>
        public PlotPosition PlotPosition { get; private set; }

        /// <summary>
        /// Retrieves or sets the plot status for the position passed.
        /// </summary>
        public Plot.Status PlotStatus { get; set; }

        /// <summary>
        /// Gets a value indicating if the plot is off the sub map.
        /// </summary>
        public bool OutOfSubMap { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the plot has any data collected.
        /// </summary>
        public bool HasData { get; set; }
    }
}
