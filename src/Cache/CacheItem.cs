/*
 * Holds one plot's cached values: a plot key built from the two ids, identifier and trait strings
 * keyed by integer id, the plot and sub-plot status, and flags that record whether a data check
 * has run and what it found. Setters add a new entry or overwrite an existing one. Getters index
 * the dictionaries directly, so a caller checks HasIdentifier or HasTrait before reading.
 */
using System.Collections.Generic;
using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache
{
    /// <summary>
    /// Represents a plot's data in the plot cache.
    /// </summary>
    public class CacheItem
    {
        /// <summary>
        /// A stored null or empty string still counts as present for HasIdentifier, so it is
        /// returned from here and not looked up again.
        /// </summary>
        private readonly Dictionary<int, string> _identifierData;
        private readonly Dictionary<int, string> _traitData;

        public CacheItem(int databaseId, int subId)
        {
            this.PlotKey = new PlotKey(databaseId, subId);
            _identifierData = new Dictionary<int, string>();
            _traitData = new Dictionary<int, string>();
        }

        public Plot.Status SubPlotStatus { get; set; }

        public Plot.Status PlotStatus { get; set; }

        public PlotKey PlotKey { get; private set; }

        public bool CheckedForPlotData { get; set; }

        public bool CheckedForSubPlotData { get; set; }

        public bool PlotHasData { get; set; }

        public bool PlotHasSubPlotData { get; set; }

        public string GetIdentifierData(int identifierId)
        {
            // Throws KeyNotFoundException when the id was never set, rather than returning a
            // default value.
            return _identifierData[identifierId];
        }

        /// <summary>
        /// Calling this twice with the same id keeps only the second value.
        /// </summary>
        public void SetIdentifierData(int identifierId, string identifierValue)
        {
            if (HasIdentifier(identifierId))
            {
                _identifierData[identifierId] = identifierValue;
            }
            else
            {
                _identifierData.Add(identifierId, identifierValue);
            }
        }

        public string GetTraitData(int traitKey)
        {
            return _traitData[traitKey];
        }

        public void SetTraitData(int traitKey, string traitValue)
        {
            if (HasTrait(traitKey))
            {
                _traitData[traitKey] = traitValue;
            }
            else
            {
                _traitData.Add(traitKey, traitValue);
            }
        }

        public void ClearTraitData(int traitId)
        {
            // Clearing a trait that is not present does nothing.
            if (_traitData.ContainsKey(traitId))
            {
                _traitData.Remove(traitId);
            }
        }

        public bool HasIdentifier(int identifierId)
        {
            return _identifierData.ContainsKey(identifierId);
        }

        public bool HasTrait(int traitKey)
        {
            return _traitData.ContainsKey(traitKey);
        }
    }
}
