using System;
using Velviza.Frs.Database.Cache;

namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// A factory class for creating data controllers.
    /// </summary>
    public static class DataControllerFactory
    {
        /// <summary>
        /// Given a map database object, this method returns a identifier data controller
        /// for the given map database.
        /// </summary>
        /// <param name="mapDatabase">
        /// A map database object containing the functionality needed to get/save
        /// identifier data.
        /// </param>
        /// <returns>
        /// A identifier data controller for the map.
        /// </returns>
        public static IIdentifierDataController GetIdentiferDataControllerFromMap(MapDatabase mapDatabase)
        {
            // Checked first because reading a method group off a null instance would throw
            // NullReferenceException instead of this clearer argument error.
            if (mapDatabase == null)
            {
                throw new ArgumentNullException("mapDatabase", "The map database object cannot be null.");
            }

            // The controller receives delegates bound to this map database instance, so every load
            // and save goes back to the same database.
            return new IdentifierDataController(mapDatabase.GetPlotIdentifierDataString, mapDatabase.SavePlotIdentifierData);
        }

        /// <summary>
        /// Given a map database, this method creates a plot data controller for the given map database.
        /// </summary>
        /// <param name="mapDatabase">
        /// A map database object containing the functionality needed to interact with
        /// the map database.
        /// </param>
        /// <returns>
        /// A trait data controller for the map.
        /// </returns>
        public static ITraitDataController GetTraitDataControllerFromMap(MapDatabase mapDatabase)
        {
            if (mapDatabase == null)
            {
                throw new ArgumentNullException("mapDatabase", "The map database object cannot be null.");
            }

            // The delegates are passed in order: get, save, has-data check, remove. They must
            // match the TraitDataController constructor's parameter order.
            return new TraitDataController(mapDatabase.GetTraitDataString, mapDatabase.SaveTraitData, mapDatabase.PlotHasData, mapDatabase.RemoveTraitData);
        }

        /// <summary>
        /// Given a map database, this method creates a plot record creator for the given map database.
        /// </summary>
        /// <returns>
        /// A plot record creator for the map.
        /// </returns>
        public static IPlotRecordCreator GetPlotRecordCreatorFromMap(MapDatabase mapDatabase)
        {
            if (mapDatabase == null)
            {
                throw new ArgumentNullException("mapDatabase", "The map database object cannot be null.");
            }

            // The plot lookup comes first, then the sub-plot record id lookup.
            return new PlotRecordCreator(mapDatabase.GetPlotRecordId, mapDatabase.GetSubPlotRecordId);
        }
    }
}
