namespace Velviza.FRS.Database.Cache
{
    using System;
    using Velviza.Frs.Database.Cache;
    using Velviza.Frs.Database.Data;

    /// <summary>
    /// Identifier data controller that gets and saves identifier data through the given delegates.
    /// </summary>
    public class IdentifierDataController : IIdentifierDataController
    {
        private readonly GetIdentifierDataDelegate _getIdentifierData;
        private readonly SaveIdentifierDataDelegate _saveIdentifierData;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="getIdentifierDataDelegate">The delegate that gets identifier data.</param>
        /// <param name="saveIdentifierDataDelegate">The delegate that saves identifier data.</param>
        public IdentifierDataController(GetIdentifierDataDelegate getIdentifierDataDelegate,
                                        SaveIdentifierDataDelegate saveIdentifierDataDelegate)
        {
            // Both delegates are checked here, so the interface members can call them without a
            // null check of their own.
            if (getIdentifierDataDelegate == null)
                throw new ArgumentNullException("getIdentifierDataDelegate", "The get identifier data delegate cannot be null.");

            if (saveIdentifierDataDelegate == null)
                throw new ArgumentNullException("saveIdentifierDataDelegate", "The save identifier data delegate cannot be null.");

            _getIdentifierData = getIdentifierDataDelegate;
            _saveIdentifierData = saveIdentifierDataDelegate;
        }

        #region IIdentifierDataController Members

        /// <summary>
        /// Returns whatever the delegate returns, null or empty text included; this class adds no
        /// caching.
        /// </summary>
        public string GetIdentifierData(PlotKey plotKey, IdentifierQuery identifierQuery)
        {
            return _getIdentifierData(plotKey, identifierQuery);
        }

        public void SaveIdentifierData(PlotKey plotKey, IdentifierData identifierData)
        {
            _saveIdentifierData(plotKey, identifierData);
        }

        #endregion
    }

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
            // Starts as an empty string rather than null, so a handler that never sets it still
            // leaves text that callers can use as it is.
            IdentifierDataString = string.Empty;
        }
    }
}
