using System;
using Velviza.FRS.Database.Cache;

namespace Velviza.Frs.Database.Cache
{
    /// <summary>
    /// Delegate for GetTextDataDelegate
    /// </summary>
    /// <param name="plotKey">The plot key.</param>
    /// <param name="traitQuery">The trait query.</param>
    /// <returns></returns>
    public delegate string GetTraitDataStringDelegate(PlotKey plotKey, TraitQuery traitQuery);

    /// <summary>
    /// SaveTraitDataDelegate
    /// </summary>
    /// <param name="plotKey">The plot key.</param>
    /// <param name="traitQuery">The trait query.</param>
    /// <param name="traitData">The trait data.</param>
    /// <returns></returns>
    public delegate string SaveTraitDataDelegate(PlotKey plotKey, TraitQuery traitQuery,
        TraitSaveData traitData);

    /// <summary>
    /// PlotHasData delegate
    /// </summary>
    /// <param name="plotKey">The plot key.</param>
    /// <param name="checkSubplot">if set to <c>true</c> [check subplot].</param>
    /// <returns></returns>
    public delegate bool PlotHasDataDelegate(PlotKey plotKey, bool checkSubplot);

    /// <summary>
    /// Remove plot data.
    /// </summary>
    /// <param name="plotKey">The plot key.</param>
    /// <param name="traitQuery">The trait query.</param>
    /// <returns></returns>
    public delegate bool RemovePlotDataDelegate(PlotKey plotKey, TraitQuery traitQuery);
}

namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// Interface to the trait data
    /// </summary>
    public interface ITraitDataController
    {

        /// <summary>
        /// Gets the trait data.
        /// </summary>
        /// <param name="plotKey">The plot key.</param>
        /// <param name="traitQuery">The trait query.</param>
        /// <returns></returns>
        string GetTraitData(PlotKey plotKey, TraitQuery traitQuery);

        /// <summary>
        /// Saves the trait data.
        /// </summary>
        /// <param name="plotKey">The plot key.</param>
        /// <param name="traitQuery">The trait query.</param>
        /// <param name="traitData">The trait data.</param>
        /// <returns></returns>
        string SaveTraitData(PlotKey plotKey, TraitQuery traitQuery, TraitSaveData traitData);

        /// <summary>
        /// Determines whether [has plot data] [the specified plot key].
        /// </summary>
        /// <param name="plotKey">The plot key.</param>
        /// <param name="checkSubplot">if set to <c>true</c> [check subplot].</param>
        /// <returns></returns>
        bool PlotHasData(PlotKey plotKey, bool checkSubplot);

        /// <summary>
        /// Removes the trait data.
        /// </summary>
        /// <param name="plotKey">The plot key.</param>
        /// <param name="traitQuery">The trait query.</param>
        /// <returns></returns>
        bool RemoveTraitData(PlotKey plotKey, TraitQuery traitQuery);
    }
}
