/*
 * Adapts four caller-supplied delegates to the ITraitDataController interface, so trait data
 * reads, saves, plot checks and removals go to whatever storage those delegates wrap. The
 * constructor must receive all four delegates. Each interface method then passes its arguments
 * through unchanged and returns the delegate's result. The class holds no state of its own.
 */
using System;
using Velviza.FRS.Database.Cache;
using Velviza.Frs.Database.Data;

namespace Velviza.Frs.Database.Cache
{
    public class TraitDataController : ITraitDataController
    {
        private readonly GetTraitDataStringDelegate _getTraitData;
        private readonly PlotHasDataDelegate _plotHasData;
        private readonly SaveTraitDataDelegate _saveTraitData;
        private readonly RemovePlotDataDelegate _removePlotData;

        /// <summary>
        /// Parameters come in the order get, save, plot-has-data, remove, which differs from the
        /// field order. A null in any of them throws ArgumentNullException before any field is
        /// assigned, so every method can call its delegate without a null check.
        /// </summary>
        public TraitDataController(GetTraitDataStringDelegate getTraitDataDelegate,
                                    SaveTraitDataDelegate saveTraitDataDelegate, PlotHasDataDelegate plotHasDataDelegate, RemovePlotDataDelegate removePlotDataDelegate)
        {
            if(getTraitDataDelegate == null)
                throw new ArgumentNullException("getTraitDataDelegate", "The get trait data delegate cannot be null.");

            if(saveTraitDataDelegate == null)
                throw new ArgumentNullException("saveTraitDataDelegate", "The update trait data delegate cannot be null.");

            if(plotHasDataDelegate == null)
                throw new ArgumentNullException("plotHasDataDelegate", "The plot has data delegate cannot be null.");

            if(removePlotDataDelegate == null)
                throw new ArgumentNullException("removePlotDataDelegate", "The remove plot data delegate cannot be null.");

            _getTraitData = getTraitDataDelegate;
            _saveTraitData = saveTraitDataDelegate;
            _plotHasData = plotHasDataDelegate;
            _removePlotData = removePlotDataDelegate;            
        }

        #region ITraitDataController Members

        public string GetTraitData(PlotKey plotKey, TraitQuery traitQuery)
        {
            return _getTraitData(plotKey, traitQuery);
        }

        public string SaveTraitData(PlotKey plotKey, TraitQuery traitQuery, TraitSaveData traitData)
        {
            return _saveTraitData(plotKey, traitQuery, traitData);
        }

        public bool PlotHasData(PlotKey plotKey, bool checkSubPlot)
        {
            return _plotHasData(plotKey, checkSubPlot);
        }

        /// <summary>
        /// Removal goes to the remove-plot-data delegate with the same key and query.
        /// </summary>
        public bool RemoveTraitData(PlotKey plotKey, TraitQuery traitQuery)
        {
            return _removePlotData(plotKey, traitQuery);
        }

        #endregion
    }
}
