using System;
using System.Collections.Generic;
using Velviza.Frs.Database.Data;
using Velviza.FRS.Logger;


namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// Caches per-plot data keyed by plot and sub plot position. An item is loaded on first access.
    /// Items are evicted in the order they were added once more than cacheSize keys are queued. A
    /// plot-level key uses PlotPosition.Empty as its sub plot position.
    /// </summary>
    public class PlotDataManager
    {
        private readonly CacheItemCreator _cacheItemCreator;
        private readonly Queue<CacheKey> _cacheQueue;
        private readonly int _cacheSize;
        private readonly IIdentifierDataController _identifierController;
        private readonly Dictionary<CacheKey, CacheItem> _plotCache;
        private readonly PlotPositionCalculator _plotPositionCalculator;
        private readonly ITraitDataController _traitController;

        /// <param name="cacheSize">
        /// The number of plots that are stored in the cache.
        /// </param>
        public PlotDataManager(ITraitDataController traitController, IIdentifierDataController identifierController, IPlotRecordCreator plotRecordCreator, 
                         PlotPositionCalculator plotPositionCalculator, int cacheSize)
        {
            _traitController = traitController;
            _identifierController = identifierController;
            _cacheItemCreator = new CacheItemCreator(plotPositionCalculator, plotRecordCreator);

            // cacheSize must be at least 1. Every read adds its item and then trims, so with 0 the
            // item just added is evicted and the indexer lookup that follows throws
            // KeyNotFoundException.
            _cacheSize = cacheSize;
            _plotPositionCalculator = plotPositionCalculator;
            // Add a few extra spaces in the dictionary for new plots, then trim queue and Dictionary once the cache 
            // has reached its max size.
            _plotCache = new Dictionary<CacheKey, CacheItem>(cacheSize + 10);
            _cacheQueue = new Queue<CacheKey>(cacheSize + 10);
        }

        /// <summary>
        /// Returns the string plot position data for the given index.
        /// </summary>
        public string GetPlotPositionString(PlotPosition plotPosition)
        {
            PlotPosition displayPosition = _plotPositionCalculator.GetPlotDisplayPosition(plotPosition);

            // Display range and row joined by a comma, for example "105,3".
            return displayPosition.Range + "," + displayPosition.Row;
        }

        /// <summary>
        /// Gets the data for the given identifier data.
        /// </summary>
        /// <param name="identifierQuery">
        /// The container for the identifier query parameters.
        /// </param>
        public string GetIdentifierText(IdentifierQuery identifierQuery)
        {
            int identifierId = identifierQuery.IdentifierId;
            // The item is loaded before the switch, even though only the default branch reads it.
            CacheKey cacheKey = GetPlotCacheKey(identifierQuery.PlotPosition, identifierQuery.SubPlotPosition);

            // Check if the plot data is in the cache, if it isn't explicitly request it.
            if (!IsPlotInCache(cacheKey))
            {
                // Plot isn't in cache, explicitly fetch data.
                AddNewPlotCacheItem(cacheKey, false);
            }

            switch (identifierQuery.IdentifierType)
            {
                // Range and Row are computed from the display position, not the database, so they
                // are returned even where no plot exists.
                case Identifier.IdentifierType.Range:
                case Identifier.IdentifierType.Row:
                    // Check the exact positoin of the plot.  This is an easier way of getting the range and row
                    // number when displaying numbered by ranges and row numbers.
                    PlotPosition plotDisplayPosition = _plotPositionCalculator.GetPlotDisplayPosition(identifierQuery.PlotPosition);

                    if (identifierQuery.IdentifierType == Identifier.IdentifierType.Range)
                    {
                        return plotDisplayPosition.Range.ToString();
                    }

                    return plotDisplayPosition.Row.ToString();

                case Identifier.IdentifierType.SubRange:
                case Identifier.IdentifierType.SubRow:
                    // Check the exact positoin of the plot.  This is an easier way of getting the range and row
                    // number when displaying numbered by ranges and row numbers.
                    var subPlotDisplayPostion = _plotPositionCalculator.GetSubPlotDisplayPosition(identifierQuery.SubPlotPosition);

                    if (identifierQuery.IdentifierType == Identifier.IdentifierType.SubRange)
                    {
                        return subPlotDisplayPostion.Range.ToString();
                    }

                    return subPlotDisplayPostion.Row.ToString();

                case Identifier.IdentifierType.StdPlotId:
                    int stdPlotId = _plotPositionCalculator.GetStandardPlotId(identifierQuery.PlotPosition);

                    return stdPlotId.ToString();

                default:
                {
                    // Some identifier types such as wildcard cannot be retrieved in the 
                    // previous manner, instead we get them from the database.

                    // Check if the gui has already fetched this data, if so return it.
                    PlotKey plotKey = _plotCache[cacheKey].PlotKey;
                    // With no plot at this position, empty text is returned and nothing is cached
                    // for the identifier.
                    if (plotKey.PlotId == 0)
                    {
                        return string.Empty;
                    }

                    if (!PlotPosition.IsNullOrEmpty(identifierQuery.SubPlotPosition) && plotKey.SubPlotId == 0)
                    {
                        return string.Empty;
                    }

                    // Check if the identifier has already been looked up, if so return the existing value
                    // instead of searching the database.
                    if (_plotCache[cacheKey].HasIdentifier(identifierId))
                    {
                        // Values are cached per identifier id on the plot's item, so they are lost
                        // when the item is evicted or replaced.
                        return _plotCache[cacheKey].GetIdentifierData(identifierId);
                    }

                    // Didn't find it in the cache, go lookup the value.
                    string identifierText = _identifierController.GetIdentifierData(plotKey, identifierQuery);

                    // Cache result, then return to caller.
                    _plotCache[cacheKey].SetIdentifierData(identifierId, identifierText);

                    return identifierText;
                }
            }
        }

        /// <summary>
        /// Returns the string value for the given trait. Data is checked in the local cache 
        /// first, if it isn't found it is queried in the database.
        /// </summary>
        /// <param name="traitQuery">
        /// The query parameters for trait lookup.
        /// </param>
        /// <returns>
        /// The data for the trait in a string format.
        /// </returns>
        public string GetTraitText(TraitQuery traitQuery)
        {
            CacheKey cacheKey = GetPlotCacheKey(traitQuery.PlotPosition, traitQuery.SubPlotPosition);

            // Check if the plot data is in the cache, if it isn't explicitly request it.
            if (!IsPlotInCache(cacheKey))
            {
                // Plot isn't in cache, explicitly fetch data.
                AddNewPlotCacheItem(cacheKey, false);
            }

            // The same zero-id checks as for identifiers apply. A missing plot or a missing
            // requested sub plot returns empty without querying.
            PlotKey localPlotKey = _plotCache[cacheKey].PlotKey;

            if (localPlotKey.PlotId == 0)
            {
                return string.Empty;
            }

            if (!PlotPosition.IsNullOrEmpty(traitQuery.SubPlotPosition) && localPlotKey.SubPlotId == 0)
            {
                return string.Empty;
            }

            // Keyed through GetTraitKey, so each replicate of a repeated trait has its own slot.
            int traitKey = GetTraitKey(traitQuery.Trait);

            // Check if the gui has already fetched this data, if so return it.
            if (_plotCache[cacheKey].HasTrait(traitKey))
            {
                return _plotCache[cacheKey].GetTraitData(traitKey);
            }

            // Didn't find it in the cache, go lookup the value.
            string traitString = _traitController.GetTraitData(localPlotKey, traitQuery);

            // Cache result, then return to caller.
            UpdateCacheTraitValue(cacheKey, traitKey, traitString);

            return traitString;
        }

        private void UpdateCacheTraitValue(CacheKey cacheKey, int traitKey, string traitDataString)
        {
            // Cache result, then return to caller.
            _plotCache[cacheKey].SetTraitData(traitKey, traitDataString);

            // Only a non-empty value proves the plot has data. An empty one leaves the flags as
            // they are, since other traits may still hold data.
            if (!string.IsNullOrEmpty(traitDataString))
            {
                UpdatePlotDataState(cacheKey, true, true);
            }
        }

        private void UpdatePlotDataState(CacheKey cacheKey, bool dataCheckedFor, bool plotHasData)
        {
            // Check if the data is a plot or sub plot data value.
            if (!PlotPosition.IsNullOrEmpty(cacheKey.SubPlotPosition))
            {
                // A sub plot value is recorded on the parent plot-level item, where PlotHasData
                // with checkSubplot true reads it. The sub plot item's own flags are not changed.
                CacheKey plotLevelKey = GetPlotCacheKey(cacheKey.PlotPosition, PlotPosition.Empty);

                // update the HasPlotData value for the parent plot if it is in the cache.
                if (_plotCache.ContainsKey(plotLevelKey))
                {
                    PlotKey plotKey = _plotCache[plotLevelKey].PlotKey;
                    if (plotKey.PlotId == 0)
                    {
                        // A parent cached with PlotId 0 is rebuilt without creating rows, so it
                        // picks up a plot the save may have just created. The flags are then set
                        // on the new item.
                        _plotCache[plotLevelKey] = _cacheItemCreator.CreatePlotCacheItem(plotLevelKey.PlotPosition, plotLevelKey.SubPlotPosition, false);
                    }

                    _plotCache[plotLevelKey].CheckedForSubPlotData = dataCheckedFor;
                    _plotCache[plotLevelKey].PlotHasSubPlotData = plotHasData;
                }
            }
            else
            {
                // Cache log for later use.
                _plotCache[cacheKey].CheckedForPlotData = dataCheckedFor;
                _plotCache[cacheKey].PlotHasData = plotHasData;
            }
        }

        /// <summary>
        /// Saves the trait data for the given trait query.
        /// </summary>
        /// <param name="traitQuery">
        /// The container for the trait query information.
        /// </param>
        /// <param name="traitData">
        /// The value of the string that is being entered for the trait.
        /// </param>
        /// <param name="identifiers">
        /// A list of identifiers that are in the current map's identifier set.
        /// </param>
        /// <param name="traitsInTemplate">
        /// A list of traits that are in the current map's trait map template.
        /// </param>
        /// <returns>
        /// The value of the data that was saved.
        /// </returns>
        public string SaveTraitData(TraitQuery traitQuery, TraitSaveData traitData, IList<Identifier> identifiers, 
                                    IList<MapTraitTemplateInfo> traitsInTemplate)
        {
            // Write data to the back up log.
            WriteDataToBackupLog(traitQuery, traitData, identifiers, traitsInTemplate);

            // The backup entry is written before the lookup and the database save, so it is logged
            // even if the save throws. Building it reads identifier text, which can add and evict
            // cache items.
            CacheKey cacheKey = GetPlotCacheKey(traitQuery.PlotPosition, traitQuery.SubPlotPosition);

            // Check if the plot data is in the cache, if it isn't explicitly request it.
            if (!IsPlotInCache(cacheKey))
            {
                // Plot isn't in cache, explicitly fetch data and create the plot if its missing.
                AddNewPlotCacheItem(cacheKey, true);
            }

            PlotKey localPlotKey = _plotCache[cacheKey].PlotKey;

            // Check if the plot or sub plot is missing, if so create them and recache the plot.
            bool recreatePlot = false;
            
            if (localPlotKey.PlotId == 0)
            {
                recreatePlot = true;
            }
            else if (!PlotPosition.IsNullOrEmpty(cacheKey.SubPlotPosition) && localPlotKey.SubPlotId == 0)
            {
                recreatePlot = true;
            }

            if (recreatePlot)
            {
                // Replace the old plot tag in the cache, this forces the plot to be created either in the database.
                _plotCache[cacheKey] = _cacheItemCreator.CreatePlotCacheItem(cacheKey.PlotPosition, cacheKey.SubPlotPosition, true);
            }

            // Read again after the possible replacement; the key read above may still hold zero
            // ids.
            localPlotKey = _plotCache[cacheKey].PlotKey;

            // Save trait to database and return the exact value that was saved (trait specific).
            string traitDataValue = _traitController.SaveTraitData(localPlotKey, traitQuery, traitData);

            // Update in the cache
            int traitKey = GetTraitKey(traitQuery.Trait);
            UpdateCacheTraitValue(cacheKey, traitKey, traitDataValue);

            return traitDataValue;
        }

        /// <summary>
        /// Removes the trait data for the given trait in the trait query.
        /// </summary>
        /// <param name="traitQuery">
        /// The trait query container.
        /// </param>
        /// <param name="identifiers">
        /// The identifiers in the map.
        /// </param>
        /// <param name="traitsInTemplate">
        /// The trait map template.
        /// </param>
        /// <returns>
        /// If the trait data was removed succcessfully flagged as true, else false.
        /// </returns>
        public bool RemoveTraitData(TraitQuery traitQuery, IList<Identifier> identifiers, IList<MapTraitTemplateInfo> traitsInTemplate)
        {
            // Only plots already in the cache can be removed from. An uncached plot returns false
            // without calling the trait controller.
            CacheKey cacheKey = GetPlotCacheKey(traitQuery.PlotPosition, traitQuery.SubPlotPosition);

            // Check if the plot data is in the cache, if it isn't explicitly request it.
            if (!IsPlotInCache(cacheKey))
            {
                return false;
            }

            PlotKey localPlotKey = _plotCache[cacheKey].PlotKey;

            // Save trait to database and return the exact value that was saved (trait specific).
            bool removeAction = _traitController.RemoveTraitData(localPlotKey, traitQuery);

            if (!removeAction)
            {
                return false;
            }

            // Update in the cache
            int traitKey = GetTraitKey(traitQuery.Trait);
            UpdateCacheTraitValue(cacheKey, traitKey, string.Empty);
            // The empty value above leaves the flags alone, so they are reset to unchecked here
            // and the next PlotHasData call asks the controller again.
            UpdatePlotDataState(cacheKey, false, false);

            // Write data to the back up log.
            WriteDataToBackupLog(traitQuery, null, identifiers, traitsInTemplate);

            // Unlike a save, the backup entry is written only after a successful removal, with the
            // text "deleted" for this trait.
            return true;
        }

        private void WriteDataToBackupLog(TraitQuery traitQuery, TraitSaveData traitData, IList<Identifier> identifiers, 
                                          IList<MapTraitTemplateInfo> traitsInTemplate)
        {
            // Get the trait data as a string.
            string traitString = string.Empty;
            int traitId = traitQuery.Trait.TraitId;

            if (traitData != null)
            {
                // Trait types not listed here leave the text empty.
                switch (traitQuery.Trait.TraitType)
                {
                    case Trait.TraitType.Int:
                    case Trait.TraitType.Double:
                        // ToString uses the current culture's number format. The fields are joined
                        // with that culture's list separator below.
                        traitString = traitData.NumericData.ToString();
                        break;
                    case Trait.TraitType.DateTime:
                        traitString = SystemData.Instance.GetDateTimeString((DateTime)traitData.DateData);
                        break;
                    case Trait.TraitType.String:
                        traitString = traitData.StringData;
                        break;
                }
            }
            else
            {
                traitString = "deleted";
            }

            // Get all identifier data.
            var backUpData = new BackUpData[identifiers.Count];

            for (int index = 0; index < identifiers.Count; index++)
            {
                Identifier identifier = identifiers[index];
                var query = new IdentifierQuery(traitQuery.PlotPosition, traitQuery.SubPlotPosition, 
                                                identifier.DatabaseId, identifier.Type);
                string identifierText = GetIdentifierText(query);
                backUpData[index] = new BackUpData(string.Empty, identifierText);
            }

            // Get all trait data.
            var traitBackUpData = new BackUpData[traitsInTemplate.Count];

            for (int index = 0; index < traitsInTemplate.Count; index++)
            {
                // Every template trait gets an entry. Only the one for this trait gets the value,
                // and for a repetitive trait only the one whose RepId matches.
                traitBackUpData[index] = new BackUpData();

                MapTraitTemplateInfo mapTraitTemplateInfo = traitsInTemplate[index];

                if (mapTraitTemplateInfo.TraitId == traitId)
                {
                    if (mapTraitTemplateInfo.IsRepetitive)
                    {
                        if (mapTraitTemplateInfo.RepId == traitQuery.Trait.RepId)
                        {
                            traitBackUpData[index].Data = traitString;
                        }
                    }
                    else
                    {
                        traitBackUpData[index].Data = traitString;
                    }
                }
            }

            // Add data to the backup log.
            BackupLogger.WriteBackUp(backUpData, traitBackUpData, new BackUpData[0], 
                SystemData.Instance.CurrentLanguageCulture.TextInfo.ListSeparator);
        }

        /// <summary>
        /// Gets the map view options for the given plot position.
        /// </summary>
        /// <param name="plotPosition">
        /// The gui position of the plot.
        /// </param>
        /// <param name="subPlotPosition">
        /// The sub plot position (empty if no sub plot data needed).
        /// </param>
        /// <returns>
        /// The view options to use when viewing the plot.
        /// </returns>
        public Plot.Status GetPlotStatus(PlotPosition plotPosition, PlotPosition subPlotPosition)
        {
            CacheKey cacheKey = GetPlotCacheKey(plotPosition, subPlotPosition);

            //Check if the plot data is in the cache, if it isn't explicitly request it.
            if (!IsPlotInCache(cacheKey))
            {
                //Plot isn't in cache, explicitly fetch data.
                AddNewPlotCacheItem(cacheKey, false);
            }

            PlotKey localPlotKey = _plotCache[cacheKey].PlotKey;

            // The database id will be 0 if no plot existed in the location cached.
            if (localPlotKey.PlotId == 0)
            {
                return Plot.Status.Active;
            }
            
            // Check if the notation is for a plot or sub plot
            if (!PlotPosition.IsNullOrEmpty(subPlotPosition))
            {
                // If the plot doesn't have sub plot data then the default 'active' value is used.
                if (localPlotKey.SubPlotId == 0)
                {
                    return Plot.Status.Active;
                }

                // A missing plot or sub plot has already returned Active above.
                return _plotCache[cacheKey].SubPlotStatus;
            }

            return _plotCache[cacheKey].PlotStatus;
        }

        /// <summary>
        /// Gets whether the plot has data in one of its subplots (or itself).
        /// </summary>
        /// <param name="plotPosition">
        /// The position of the plot.
        /// </param>
        /// <param name="checkSubplot">
        /// If true will check the subplots for the data, if false
        /// just checks if the plot has anydata for the specified plot position.
        /// </param>
        /// <returns>
        /// If the specified plot or the specified plots subplots contain data.
        /// </returns>
        public bool PlotHasData(PlotPosition plotPosition, bool checkSubplot)
        {
            // Always uses the plot-level key; sub plot data is answered from the parent's flags.
            CacheKey cacheKey = GetPlotCacheKey(plotPosition, PlotPosition.Empty);

            //Check if the plot data is in the cache, if it isn't explicitly request it.
            if (!IsPlotInCache(cacheKey))
            {
                //Plot isn't in cache, explicitly fetch data.
                AddNewPlotCacheItem(cacheKey, false);
            }

            PlotKey localPlotKey = _plotCache[cacheKey].PlotKey;

            // The database id will be 0 if no plot existed in the location cached so data doesn't exist.
            if (localPlotKey.PlotId == 0)
            {
                return false;
            }

            if (checkSubplot)
            {
                // Each answer is asked of the controller once and then reused until
                // UpdatePlotDataState resets the flags or the item is evicted or replaced.
                if (!_plotCache[cacheKey].CheckedForSubPlotData)
                {
                    _plotCache[cacheKey].PlotHasSubPlotData = _traitController.PlotHasData(localPlotKey, true);
                    _plotCache[cacheKey].CheckedForSubPlotData = true;
                }

                return _plotCache[cacheKey].PlotHasSubPlotData;
            }

            if (!_plotCache[cacheKey].CheckedForPlotData)
            {
                _plotCache[cacheKey].PlotHasData = _traitController.PlotHasData(localPlotKey, false);
                _plotCache[cacheKey].CheckedForPlotData = true;
            }

            return _plotCache[cacheKey].PlotHasData;
        }

        /// <summary>
        /// Add throws on a duplicate key, so this is only called after IsPlotInCache returned
        /// false.
        /// </summary>
        private void AddNewPlotCacheItem(CacheKey cacheKey, bool creatIfMissing)
        {
            CacheItem cacheItem = _cacheItemCreator.CreatePlotCacheItem(cacheKey.PlotPosition, cacheKey.SubPlotPosition, creatIfMissing);
            _plotCache.Add(cacheKey, cacheItem);
            _cacheQueue.Enqueue(cacheKey);
            TrimCache();
        }

        /// <summary>
        /// Creates the cache key for the given plot and sub plot positions.
        /// </summary>
        private static CacheKey GetPlotCacheKey(PlotPosition plotPosition, PlotPosition subPlotPosition)
        {
            return new CacheKey(plotPosition, subPlotPosition);
        }

        /// <summary>
        /// Gets the cache key for the trait.
        /// </summary>
        private static int GetTraitKey(MapTraitTemplateInfo trait)
        {
            // For replicated traits, the date is appended.
            if (!trait.RepId.IsNull)
            {
                // Replicated traits get a negative key, so they cannot collide with the positive
                // ids of single-valued traits while the day count stays below 100000. For TraitId
                // 3 and a RepId 10 days after the base date the key is -(3 * 100000 + 10) =
                // -300010. The product fits in an int only for TraitId up to 21474.
                return -(trait.TraitId * 100000 + (trait.RepId.Value - new DateTime(1900, 1, 1)).Days);
            }

            // For single valued traits, just the id is returned.
            return trait.TraitId;
        }

        private bool IsPlotInCache(CacheKey cacheKey)
        {
            return _plotCache.ContainsKey(cacheKey);
        }

        /// <summary>
        /// Eviction is first in, first out by time of adding. Reads never move a key, and replacing
        /// an item through the indexer keeps the key's original place in the queue.
        /// </summary>
        private void TrimCache()
        {
            while (_cacheQueue.Count > _cacheSize)
            {
                CacheKey removeKey = _cacheQueue.Dequeue();
                if (_plotCache.ContainsKey(removeKey))
                {
                    _plotCache.Remove(removeKey);
                }
            }
        }
    }
}
