using System.Data.SqlServerCe;
using Velviza.Frs.Database.Data;

namespace Velviza.Frs.Database
{
    /// <summary>
    /// Extension methods to make the database functionality work more seamlessly.
    /// </summary>
    public static class RecordFillerExtensions
    {
        /// <summary>
        /// Processes the database data into the plot.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the plot information.</param>
        /// <param name="plot">The <see cref="Plot"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, Plot plot)
        {
            // The argument checks all run before any column is set, so a rejected plot leaves the
            // record unchanged.
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");
            if (plot == null)
                throw new System.ArgumentNullException("plot", "The plot record cannot be null.");
            // Both positions are read inside the try block, where a NullReferenceException would
            // not be caught; checking them here turns that case into an ArgumentException naming
            // plot.
            if (plot.PlotPosition == null)
                throw new System.ArgumentException("The plot's position cannot be null.", "plot");
            if (plot.DisplayPlotPosition == null)
                throw new System.ArgumentException("The plot's display position cannot be null.", "plot");

            // Only SqlCeException goes to DatabaseErrorHandler; any other exception, such as an
            // OverflowException from a conversion below, reaches the caller. Columns set before a
            // failure keep their new values.
            try
            {
                // Columns are addressed by name, so the order of these assignments is free, but
                // each name must exist in the record's table.
                record["Range"] = plot.PlotPosition.Range;
                record["Row"] = plot.PlotPosition.Row;
                record["DisplayRange"] = plot.DisplayPlotPosition.Range;
                record["DisplayRow"] = plot.DisplayPlotPosition.Row;
                record["StdPlotId"] = plot.StandardPlotId;
                // The enum is stored as its underlying number: a PlotStatus with value 2 becomes
                // (short)2. A value outside the Int16 range throws OverflowException.
                record["Status"] = System.Convert.ToInt16(plot.PlotStatus);
                record["SubPlotInfoId"] = plot.SubPlotInfoId;
                record["Latitude"] = plot.Latitude;
                record["Longitude"] = plot.Longitude;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the sub plot.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the sub plot information.</param>
        /// <param name="subPlot">The <see cref="SubPlot"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, SubPlot subPlot)
        {
            // As in the plot overload, every check comes before the first write.
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");
            if (subPlot == null)
                throw new System.ArgumentNullException("subPlot", "The sub plot record cannot be null.");
            if (subPlot.SubPlotPosition == null)
                throw new System.ArgumentException("The sub plot's position cannot be null.", "subPlot");
            if (subPlot.DisplayPlotPosition == null)
                throw new System.ArgumentException("The sub plot's display position cannot be null.", "subPlot");

            try
            {
                record["SubRange"] = subPlot.SubPlotPosition.Range;
                record["SubRow"] = subPlot.SubPlotPosition.Row;
                record["PlotId"] = subPlot.PlotId;
                record["Status"] = System.Convert.ToInt16(subPlot.PlotStatus);
                record["DisplayRange"] = subPlot.DisplayPlotPosition.Range;
                record["DisplayRow"] = subPlot.DisplayPlotPosition.Row;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the map.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the map information.</param>
        /// <param name="map">The <see cref="Map"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, Map map)
        {
            // Only the record is checked here. The map and its MapSize and StartPlotPosition must
            // not be null; the NullReferenceException a null one causes is not caught, and comes
            // after Name, Description and Type are already set.
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["Name"] = map.Name;
                record["Description"] = map.Description;
                record["Type"] = System.Convert.ToInt16(map.Type);
                record["RowsWide"] = map.MapSize.RowsWide;
                record["RangesDeep"] = map.MapSize.RangesDeep;
                record["RowIncrement"] = map.RowIncrement;
                record["RangeIncrement"] = map.RangeIncrement;
                record["StartRange"] = map.StartPlotPosition.Range;
                record["StartRow"] = map.StartPlotPosition.Row;
                record["PlotsPerRep"] = map.PlotsPerRep;
                // Column and property names differ here; a rename on either side must keep
                // StartingStdPlotId paired with StartingPlotIdentifier.
                record["StartingStdPlotId"] = map.StartingPlotIdentifier;
                record["RepIncrement"] = map.RepIncrement;
                record["PlotIncrement"] = map.PlotIncrement;
                // Both layout enums are stored as their Int16 values, like Type above.
                record["LayoutPattern"] = System.Convert.ToInt16(map.MapLayoutPattern);
                record["PatternDirection"] = System.Convert.ToInt16(map.MapPatternDirection);
                record["BaseLeftLatitude"] = map.BaseLeftLatitude;
                record["BaseLeftLongitude"] = map.BaseLeftLongitude;
                record["BaseRightLatitude"] = map.BaseRightLatitude;
                record["BaseRightLongitude"] = map.BaseRightLongitude;
                record["PlotWidth"] = map.PlotWidth;
                record["PlotDepth"] = map.PlotDepth;
                record["AlleyDepth"] = map.AlleyDepth;
                record["ActivationCode"] = map.ActivationCode;
                record["RegistrationNumber"] = map.RegistrationNumber;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the Identifier.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the identifier information.</param>
        /// <param name="identifier">The <see cref="Identifier"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, Identifier identifier)
        {
            // This and every overload below check only the record; a null data object throws
            // NullReferenceException from inside the try, which is not caught.
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["Name"] = identifier.Name;
                record["DisplayName"] = identifier.DisplayName;
                record["Type"] = System.Convert.ToInt16(identifier.Type);
                record["SortOrder"] = identifier.SortOrder;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the IdentifierData.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the identifier data information.</param>
        /// <param name="identifierData">The <see cref="IdentifierData"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, IdentifierData identifierData)
        {
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["PlotID"] = identifierData.PlotId;
                record["IdentID"] = identifierData.IdentifierId;
                record["SubPlotId"] = identifierData.SubPlotId;
                record["NumericData"] = identifierData.NumericData;
                record["DateData"] = identifierData.DateData;
                record["StringDataId"] = identifierData.StringDataId;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the NavigationData.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the navigation data information.</param>
        /// <param name="navigationData">The <see cref="NavigationData"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, NavigationData navigationData)
        {
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["Type"] = System.Convert.ToInt16(navigationData.Type);
                record["Observers"] = navigationData.NumberOfObservors;
                record["CurrentPrimaryDirection"] = System.Convert.ToInt16(navigationData.CurrentPrimaryDirection);
                record["CurrentSecondaryDirection"] = System.Convert.ToInt16(navigationData.CurrentSecondaryDirection);
                record["CurrentPlotId"] = navigationData.CurrentPlotId;
                record["StartingPlotId"] = navigationData.StartingPlotId;
                // The CurrentPrimaryObserverId column is filled from CurrentPrimaryObserverPlotId;
                // keep this pairing when renaming either name.
                record["CurrentPrimaryObserverId"] = navigationData.CurrentPrimaryObserverPlotId;
                record["StartingPrimaryDirection"] = System.Convert.ToInt16(navigationData.StartingPrimaryDirection);
                record["StartingSecondaryDirection"] = System.Convert.ToInt16(navigationData.StartingSecondaryDirection);
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the StringData.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the string data information.</param>
        /// <param name="stringData">The <see cref="StringData"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, StringData stringData)
        {
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["Data"] = stringData.Data;
                record["NextStringDataId"] = stringData.NextStringDataId;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the SubPlotInfo.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the sub plot information.</param>
        /// <param name="subPlotInfo">The <see cref="SubPlotInfo"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, SubPlotInfo subPlotInfo)
        {
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                // MapSize and StartPlotPosition must not be null, since they are dereferenced
                // inside the try.
                record["RowsWide"] = subPlotInfo.MapSize.RowsWide;
                record["RangesDeep"] = subPlotInfo.MapSize.RangesDeep;
                record["RowIncrement"] = subPlotInfo.RowIncrement;
                record["RangeIncrement"] = subPlotInfo.RangeIncrement;
                record["StartRange"] = subPlotInfo.StartPlotPosition.Range;
                record["StartRow"] = subPlotInfo.StartPlotPosition.Row;
                record["CurrentTemplateId"] = subPlotInfo.CurrentTemplateId;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the SubMap.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the sub map information.</param>
        /// <param name="subMap">The <see cref="SubMap"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, SubMap subMap)
        {
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["CurrentNavigationId"] = subMap.CurrentNavigationId;
                record["Type"] = System.Convert.ToInt16(subMap.Type);
                // StartPlotPosition and EndPlotPosition must both be set. Name is written last, so
                // a failure on a position leaves Name unchanged.
                record["StartRange"] = subMap.StartPlotPosition.Range;
                record["StartRow"] = subMap.StartPlotPosition.Row;
                record["EndRange"] = subMap.EndPlotPosition.Range;
                record["EndRow"] = subMap.EndPlotPosition.Row;
                record["Name"] = subMap.Name;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the Template.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the template information.</param>
        /// <param name="template">The <see cref="Template"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, Template template)
        {
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["Name"] = template.Name;
                record["Description"] = template.Description;
                record["NextSequenceNum"] = template.NextSequenceNumber;
                record["CurrentNavId"] = template.CurrentNavigationId;
                record["CurrentSubMapId"] = template.CurrentSubMapId;
                record["SubPlotNavId"] = template.SubPlotNavId;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the TraitTemplates.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the trait template information.</param>
        /// <param name="traitTemplate">The <see cref="TraitTemplates"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, TraitTemplates traitTemplate)
        {
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["TraitID"] = traitTemplate.TraitId;
                record["TemplateID"] = traitTemplate.TemplateId;
                record["RepId"] = traitTemplate.RepId;
                record["SortOrder"] = traitTemplate.SortOrder;
                // Booleans are stored as a byte: true becomes 1 and false becomes 0.
                record["Visible"] = System.Convert.ToByte(traitTemplate.Visible);
                record["Editable"] = System.Convert.ToByte(traitTemplate.Editable);
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the Trait.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the trait information.</param>
        /// <param name="trait">The <see cref="Trait"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, Trait trait)
        {
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["Name"] = trait.Name;
                record["Description"] = trait.Description;
                record["Type"] = System.Convert.ToInt16(trait.Type);
                record["Length"] = trait.Length;
                record["Precision"] = trait.Precision;
                // Flags are stored as a byte, true as 1 and false as 0.
                record["Repetitive"] = System.Convert.ToByte(trait.Repetitive);
                record["DataSource"] = System.Convert.ToInt16(trait.DataSource);
                // DefaultValue is stored as text. For a numeric or date value, Convert.ToString
                // follows the current culture, so 1.5 may be written as "1,5" on some devices.
                record["DefaultValue"] = System.Convert.ToString(trait.DefaultValue);
                record["SystemTrait"] = System.Convert.ToByte(trait.SystemTrait);
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }

        /// <summary>
        /// Processes the database data into the TraitData.
        /// </summary>
        /// <param name="record">The <see cref="SqlCeUpdatableRecord"/> which contains the TraitData information.</param>
        /// <param name="traitData">The <see cref="TraitData"/> which contains the results to return.</param>
        public static void Fill(this SqlCeUpdatableRecord record, TraitData traitData)
        {
            if (record == null)
                throw new System.ArgumentNullException("record", "The result set cannot be null.");

            try
            {
                record["PlotId"] = traitData.PlotId;
                record["TraitId"] = traitData.TraitId;
                record["RepId"] = traitData.RepId;
                record["SubPlotId"] = traitData.SubPlotId;
                record["Type"] = System.Convert.ToInt16(traitData.Type);
                // Exported is stored as a byte, 1 for true and 0 for false.
                record["Exported"] = System.Convert.ToByte(traitData.Exported);
                record["SequenceNumber"] = traitData.SequenceNumber;
                record["NumericData"] = traitData.NumericData;
                record["DateData"] = traitData.DateData;
                record["StringDataId"] = traitData.StringDataId;
            }
            catch (SqlCeException sqlException)
            {
                DatabaseErrorHandler.ProcessSqlError(sqlException);
            }
        }
    }
}
