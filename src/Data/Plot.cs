using System;
using System.Data.SqlTypes;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
	///<summary>
	///  Plot Class
	///</summary>
	public class Plot
	{
		/// <summary>
		/// A new Plot has PlotStatus Active, because it is the first member and the default enum
		/// value.
		/// </summary>
		public enum Status { Active, NonActive, Filler };

		/// <summary>
		/// Both IDs stay 0 until set, though the PlotId setter itself would never accept 0.
		/// </summary>
		private int _plotId;
		private int _standardPlotId;
 
		/// <summary>
		/// Performs some initialization 
		/// </summary>
		public Plot()
		{
			// Each position gets its own instance, starting at (1, 1).
			PlotPosition = new PlotPosition(1, 1);
			DisplayPlotPosition = new PlotPosition(1, 1);
		}

		/// <summary>
		/// Performs some initialization 
		/// </summary>
		public Plot(PlotPosition position, PlotPosition displayPosition)
		{
			// The positions are stored as given; null is not rejected here.
			PlotPosition = position;
			DisplayPlotPosition = displayPosition;
		}

		/// <summary>
		/// Gets or sets the plot ID for this plot
		/// </summary>
		/// <exception cref="PlotException"> The specified plot ID is negative or zero.</exception>
		/// <returns>PlotId</returns>
		/// <seealso cref="PlotPosition"/>
		/// <seealso cref="DisplayPlotPosition"/>
		/// <seealso cref="StandardPlotId"/>
		public int PlotId
		{
			get { return _plotId; }
			set
			{
				// A plot ID must be at least 1.
				if (value <= 0)
					throw new PlotException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
				_plotId = value;
			}
		}
		/// <summary>
		/// Gets or sets the PlotPosition 
		/// </summary> 
		/// <returns>PlotPosition</returns>
		/// <remarks>This is the onsite position, i.e. for a vineyard it will be Range and Row, for an orchard
		/// it will be Tree position on the site.</remarks>
		/// <seealso cref="DisplayPlotPosition"/>
		/// <seealso cref="PlotId"/>
		/// <seealso cref="StandardPlotId"/>
		/// <seealso cref="PlotStatus"/>
		public PlotPosition PlotPosition { get; set; }
		/// <summary>
		/// Gets or sets the DisplayPlotPosition 
		/// </summary> 
		/// <returns>DisplayPlotPosition</returns>
		/// <seealso cref="PlotPosition"/>
		/// <seealso cref="PlotId"/>
		/// <seealso cref="StandardPlotId"/>
		/// <seealso cref="PlotStatus"/>
		public PlotPosition DisplayPlotPosition { get; set; }

		/// <summary>
		/// Gets or sets the Latitude 
		/// </summary> 
		/// <returns>Latitude</returns>
		/// <seealso cref="Longitude"/>
		public double Latitude { get; set; }
		/// <summary>
		/// Gets or sets the Longitude 
		/// </summary> 
		/// <returns>Longitude</returns>
		/// <seealso cref="Latitude"/>
		public double Longitude { get; set; }
		/// <summary>
		/// Gets or sets the standard plot ID 
		/// </summary> 
		/// <exception cref="PlotException"> The specified standard plot ID is negative.</exception>
		/// <returns>StandardPlotId</returns>
		/// <remarks>This is the 'id' for a standard plot.  All the plots at the same oni site position will have
		/// the same standard plot id.</remarks>
		/// <seealso cref="PlotId"/>
		/// <seealso cref="PlotPosition"/>
		/// <seealso cref="DisplayPlotPosition"/>
		/// <seealso cref="Latitude"/>
		/// <seealso cref="Longitude"/>
		public int StandardPlotId
		{
			get { return _standardPlotId; }
			set
			{
				// Zero is a valid standard plot ID; only negatives throw.
				if (value < 0)
					throw new PlotException(ResourceFetcher.GetResourceString("NegativeNumberError"));
				_standardPlotId = value;
			}
		}
		/// <summary>
		/// Gets or sets the plot status 
		/// </summary> 
		/// <returns>PlotStatus</returns>
		/// <seealso cref="PlotPosition"/>
		/// <seealso cref="DisplayPlotPosition"/>
		/// <seealso cref="PlotId"/>
		/// <seealso cref="StandardPlotId"/>
		/// <seealso cref="Latitude"/>
		/// <seealso cref="Longitude"/>
		public Status PlotStatus { get; set; }

		/// <summary>
		/// Gets or sets the plot's sub-plot level data's database id
		/// </summary> 
		/// <returns>SubPlotInfoId</returns>
		/// <seealso cref="PlotPosition"/>
		/// <seealso cref="DisplayPlotPosition"/>
		/// <seealso cref="PlotId"/>
		/// <seealso cref="StandardPlotId"/>
		/// <seealso cref="Latitude"/>
		/// <seealso cref="Longitude"/>
		public int SubPlotInfoId { get; set; }
	}
}
