using System.Data.SqlTypes;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
	///<summary>
	/// SubPlot Class
	///</summary>
	public class SubPlot
	{
		/// <summary>
		/// Both IDs stay 0 until set, though both setters reject 0.
		/// </summary>
		private int _subPlotId;
		private int _plotId;

		/// <summary>
		/// Performs some initialization 
		/// </summary>
		public SubPlot()
		{
			// DisplayPlotPosition is not set by either constructor and stays null until assigned.
			SubPlotPosition = new PlotPosition(1, 1);
		}

		/// <summary>
		/// Performs some initialization 
		/// </summary>
		public SubPlot(PlotPosition subPlotPosition)
		{
			SubPlotPosition = subPlotPosition;
		}

		/// <summary>
		/// Gets or sets the SubPlotId which is unique to every subplot.
		/// </summary> 
		/// <exception cref="SubPlotException"> The specified sub-plot ID is negative or zero.</exception>
		/// <returns>SubPlotId</returns>
		/// <seealso cref="SubPlotPosition"/>
		/// <seealso cref="DisplayPlotPosition"/>
		/// <seealso cref="PlotId"/>
		public int SubPlotId
		{
			get {return _subPlotId;}
			set
			{
				// A sub-plot ID must be at least 1.
				if (value <= 0)
					throw new SubPlotException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
				_subPlotId = value;
			}
		}

		/// <summary>
		/// Gets or sets the sub-plot position. 
		/// </summary>
		/// <seealso cref="DisplayPlotPosition"/>
		/// <seealso cref="SubPlotId"/>
		public PlotPosition SubPlotPosition { get; set; }
		/// <summary>
		/// Gets or sets the plot id 
		/// </summary>
		/// <exception cref="SubPlotException"> The specified plot ID is negative or zero.</exception>
		/// <returns>PlotId</returns>
		/// <seealso cref="SubPlotPosition"/>
		/// <seealso cref="DisplayPlotPosition"/>
		/// <seealso cref="SubPlotId"/>
		public int PlotId
		{
			get { return _plotId; }
			set
			{
				// The same rule as Plot.PlotId applies: a plot ID must be at least 1.
				if (value <= 0)
					throw new SubPlotException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
				_plotId = value;
			}
		}

		/// <summary>
		/// Gets or sets the plot status 
		/// </summary> 
		/// <returns>PlotStatus</returns>
		/// <seealso cref="SubPlotPosition"/>
		/// <seealso cref="DisplayPlotPosition"/>
		/// <seealso cref="SubPlotId"/>
		/// <seealso cref="PlotId"/>
		public Plot.Status PlotStatus { get; set; }
		/// <summary>
		/// Gets or sets the sub-plot's display position 
		/// </summary> 
		/// <returns>DisplayPlotPosition</returns>
		/// <seealso cref="SubPlotPosition"/>
		/// <seealso cref="SubPlotId"/>
		/// <seealso cref="PlotId"/>
		/// <seealso cref="PlotStatus"/>
		public PlotPosition DisplayPlotPosition { get; set; }
	}
}
