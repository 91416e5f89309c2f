using System;
using System.Data.SqlServerCe;
using Velviza.Frs.Database.Data;

namespace Velviza.Frs.Database
{
	/// <summary>
	/// These overloads write into the current row of an updatable result set by column ordinal, not
	/// by name, so the ordinals must follow the column order of the table or query behind it.
	/// Ordinals that are not set keep their values, and the row is saved only when the caller calls
	/// Update.
	/// </summary>
	public static class ResultSetFillerExtensions
	{
		/// <summary>
		/// Fills the ResultSet with data from the an object.
		/// </summary>
		/// <param name="resultSet">The ResultSet to fill.</param>
		/// <param name="plot">The plot to get the data from.</param>
		public static void Fill(this SqlCeResultSet resultSet, Plot plot)
		{
			if (resultSet == null)
			{
				throw new ArgumentNullException("resultSet", "The result set cannot be null.");
			}

			if (plot == null)
			{
				throw new ArgumentNullException("plot", "The plot cannot be null.");
			}

			if (plot.DisplayPlotPosition == null)
			{
				throw new ArgumentException("The plot's position cannot be null.", "plot");
			}

			try
			{
				// Ordinals 0 to 2 are not written. PlotPosition is neither checked nor stored
				// here; only the display position and the later columns change.
				resultSet.SetInt32(3, plot.DisplayPlotPosition.Range);
				resultSet.SetInt32(4, plot.DisplayPlotPosition.Row);
				resultSet.SetInt32(5, plot.StandardPlotId);
				resultSet.SetInt16(6, Convert.ToInt16(plot.PlotStatus));
				resultSet.SetInt32(7, plot.SubPlotInfoId);
				resultSet.SetDouble(8, plot.Latitude);
				resultSet.SetDouble(9, plot.Longitude);
			}
			catch (SqlCeException exception)
			{
				DatabaseErrorHandler.ProcessSqlError(exception);
			}
		}

		/// <summary>
		/// Fills the ResultSet with data from a SubPlot.
		/// </summary>
		/// <param name="resultSet">The ResultSet to fill.</param>
		/// <param name="subPlot">THe SubPlot to get the data from.</param>
		public static void Fill(this SqlCeResultSet resultSet, SubPlot subPlot)
		{
			if (resultSet == null)
			{
				throw new ArgumentNullException("resultSet", "The result set cannot be null.");
			}

			if (subPlot == null)
			{
				throw new ArgumentNullException("subPlot", "The sub plot cannot be null.");
			}

			if (subPlot.DisplayPlotPosition == null)
			{
				throw new ArgumentException("The sub plot's display position cannot be null.", "subPlot");
			}

			try
			{
				// Ordinals 0 to 3 are left as they are. The status goes through Convert.ToByte, so
				// its underlying value must lie within 0 to 255 before it widens to Int16.
				resultSet.SetInt16(4, Convert.ToByte(subPlot.PlotStatus));
				resultSet.SetInt32(5, subPlot.DisplayPlotPosition.Range);
				resultSet.SetInt32(6, subPlot.DisplayPlotPosition.Row);
			}
			catch (SqlCeException exception)
			{
				DatabaseErrorHandler.ProcessSqlError(exception);
			}
		}

		/// <summary>
		/// Fills the ResultSet with data from a TraitData.
		/// </summary>
		/// <param name="resultSet">The ResultSet to fill.</param>
		/// <param name="traitData">The TraitData to get the data from.</param>
		public static void Fill(this SqlCeResultSet resultSet, TraitData traitData)
		{
			if (resultSet == null)
			{
				throw new ArgumentNullException("resultSet", "The result set cannot be null.");
			}

			try
			{
				// traitData must not be null. Ordinals 0 to 4 are not written.
				resultSet.SetInt16(5, Convert.ToInt16(traitData.Type));
				resultSet.SetBoolean(6, traitData.Exported);
				resultSet.SetInt32(7, traitData.SequenceNumber);
				resultSet.SetSqlDouble(8, traitData.NumericData);
				resultSet.SetSqlDateTime(9, traitData.DateData);
				resultSet.SetInt32(10, traitData.StringDataId);
			}
			catch (SqlCeException exception)
			{
				DatabaseErrorHandler.ProcessSqlError(exception);
			}
		}

		/// <summary>
		/// Fills the ResultSet with data from a SubMap.
		/// </summary>
		/// <param name="resultSet">The ResultSet to fill.</param>
		/// <param name="subMap">The SubMap to get the data from.</param>
		public static void Fill(this SqlCeResultSet resultSet, SubMap subMap)
		{
			if (resultSet == null)
			{
				throw new ArgumentNullException("resultSet", "The result set cannot be null.");
			}

			try
			{
				// Ordinal 0 is not written. subMap and both of its positions must not be null.
				resultSet.SetInt32(1, subMap.CurrentNavigationId);
				resultSet.SetInt16(2, Convert.ToInt16(subMap.Type));
				resultSet.SetInt32(3, subMap.StartPlotPosition.Range);
				resultSet.SetInt32(4, subMap.StartPlotPosition.Row);
				resultSet.SetInt32(5, subMap.EndPlotPosition.Range);
				resultSet.SetInt32(6, subMap.EndPlotPosition.Row);
				resultSet.SetString(7, subMap.Name);
			}
			catch (SqlCeException exception)
			{
				DatabaseErrorHandler.ProcessSqlError(exception);
			}
		}

		/// <summary>
		/// Fills the ResultSet with data from a SubPlotInfo.
		/// </summary>
		/// <param name="resultSet">The ResultSet to fill.</param>
		/// <param name="subPlotInfo">The SubPlotInfo to get the data from.</param>
		public static void Fill(this SqlCeResultSet resultSet, SubPlotInfo subPlotInfo)
		{
			if (resultSet == null)
			{
				throw new ArgumentNullException("resultSet", "The result set cannot be null.");
			}

			try
			{
				// Ordinal 0 is not written. MapSize and StartPlotPosition must not be null.
				resultSet.SetInt32(1, subPlotInfo.MapSize.RowsWide);
				resultSet.SetInt32(2, subPlotInfo.MapSize.RangesDeep);
				resultSet.SetInt32(3, subPlotInfo.RowIncrement);
				resultSet.SetInt32(4, subPlotInfo.RangeIncrement);
				resultSet.SetInt32(5, subPlotInfo.StartPlotPosition.Range);
				resultSet.SetInt32(6, subPlotInfo.StartPlotPosition.Row);
				resultSet.SetInt32(7, subPlotInfo.CurrentTemplateId);
			}
			catch (SqlCeException exception)
			{
				DatabaseErrorHandler.ProcessSqlError(exception);
			}
		}
	}
}
