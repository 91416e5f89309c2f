using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// Represents an identifier query data.
    /// </summary>
    public class IdentifierQuery
    {
        /// <summary>
        /// Each value is stored as given, with no null or range check. The private setters mean
        /// callers can never change a query after it is built.
        /// </summary>
        public IdentifierQuery(PlotPosition plotPosition, PlotPosition subPlotPosition, int identifierId, Identifier.IdentifierType identifierType)
        {
            this.PlotPosition = plotPosition;
            this.SubPlotPosition = subPlotPosition;
            this.IdentifierId = identifierId;
            this.IdentifierType = identifierType;
        }

        /// <summary>
        /// Gets the plot position.
        /// </summary>
        public PlotPosition PlotPosition { get; private set; }

        /// <summary>
        /// Gets the subplot position.
        /// </summary>
        public PlotPosition SubPlotPosition { get; private set; }

        /// <summary>
        /// Gets the identifier id.
        /// </summary>
        public int IdentifierId { get; private set; }

        /// <summary>
        /// Gets the identifier type
        /// </summary>
        public Identifier.IdentifierType IdentifierType { get; private set; }
    }
}
