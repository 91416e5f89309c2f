using System.Collections.Generic;
using Velviza.Frs.Database.Data;

namespace Velviza.Frs.Database.Search
{
    /// <summary>
    /// Handles the provided search
    /// </summary>
    /// <param name="identifierId">Identifier on which to search</param>
    /// <param name="identifierData">Identifier Data</param>
    public delegate IList<PlotPosition> SearchIdentifierDelegate(int identifierId, object identifierData);
}
