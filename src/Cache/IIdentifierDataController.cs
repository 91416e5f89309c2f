using System;
using Velviza.Frs.Database.Data;
using Velviza.FRS.Database.Cache;

namespace Velviza.Frs.Database.Cache
{
    /// <summary>
    /// Delegate for GetIdentifierDataDelegate
    /// </summary>
    /// <param name="plotKey">The plot key.</param>
    /// <param name="identifierQuery">The identifier query.</param>
    /// <returns></returns>
    public delegate string GetIdentifierDataDelegate(PlotKey plotKey, IdentifierQuery identifierQuery);

    /// <summary>
    /// SaveIdentifierDataDelegate
    /// </summary>
    /// <param name="plotKey">The plot key.</param>
    /// <param name="identifierData">The trait data.</param>
    /// <returns></returns>
    public delegate void SaveIdentifierDataDelegate(PlotKey plotKey,
        IdentifierData identifierData);
}

namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// Identifier data controller interface.
    /// </summary>
    public interface IIdentifierDataController
    {
        /// <summary>
        /// Gets the identifier data.
        /// </summary>
        /// <param name="plotKey">The plot key.</param>
        /// <param name="identifierQuery">The identifier query.</param>
        /// <returns></returns>
        string GetIdentifierData(PlotKey plotKey, IdentifierQuery identifierQuery);

        /// <summary>
        /// Saves the identifier data.
        /// </summary>
        /// <param name="plotKey">The plot key.</param>
        /// <param name="identifierData">The identifier data.</param>
        void SaveIdentifierData(PlotKey plotKey, IdentifierData identifierData);

    }
}
