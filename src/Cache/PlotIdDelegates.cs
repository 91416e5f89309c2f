using System;

namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// Delegate for GetPlotId
    /// </summary>
    /// <param name="plot">The plot.</param>
    /// <param name="createIfMissing">if set to <c>true</c> [create if missing].</param>
    /// <returns></returns>
    public delegate int GetPlotIdDelegate(Velviza.Frs.Database.Data.Plot plot, bool createIfMissing);

    /// <summary>
    /// Delegate for GetSubPlotId
    /// </summary>
    /// <param name="plot">The plot.</param>
    /// <param name="subPlot">The sub plot.</param>
    /// <param name="createIfMissing">if set to <c>true</c> [create if missing].</param>
    /// <returns></returns>
    public delegate int GetSubPlotIdDelegate(Velviza.Frs.Database.Data.Plot plot, Velviza.Frs.Database.Data.SubPlot subPlot, bool createIfMissing);

}
