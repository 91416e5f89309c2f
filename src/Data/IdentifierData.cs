using System.Data.SqlTypes;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
	/// <summary>
	/// Container class for a map identifier data item.
	/// <para>Business layer class</para> 
	/// </summary> 
	public class IdentifierData
	{

		public IdentifierData()
		{
		}
		/// <summary>
		/// The fields start at 0, so a new instance reports PlotId 0 even though the setter would
		/// reject that value.
		/// </summary>
		private int _plotId;
		private int _identifierId;
		private int _subPlotId;

		/// <summary>
		/// Gets or sets the PlotId for this sub-plot trait. 
		/// </summary>
		/// <exception cref="IdentifierException"> The specified plot ID is negative or zero.</exception>
		/// <returns>PlotId</returns>
		public int PlotId
		{
			get { return _plotId; }
			set
			{
				// A plot ID must be at least 1.
				if (value <= 0)
					throw new IdentifierException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
				_plotId = value;
			}
		}
		/// <summary>
		/// Gets or sets the IdentifierId for this sub-plot trait. 
		/// </summary>
		/// <exception cref="IdentifierException"> The specified identifier ID is negative.</exception>
		/// <returns>IdentifierId</returns>
		public int IdentifierId
		{
			get { return _identifierId; }
			set
			{
				// Zero is accepted here and only negatives are rejected, unlike PlotId.
				if (value < 0)
					throw new IdentifierException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
				_identifierId = value;
			}
		}
		/// <summary>
		/// Gets or sets the SubPlotId for this sub-plot trait. 
		/// </summary>
		/// <exception cref="IdentifierException"> The specified sub-plot ID is negative.</exception>
		/// <returns>SubPlotId</returns>
		public int SubPlotId
		{
			get { return _subPlotId; }
			set
			{
				// Zero is accepted; only negative sub-plot IDs throw.
				if (value < 0)
					throw new IdentifierException(ResourceFetcher.GetResourceString("NegativeNumberError"));
				_subPlotId = value;
			}
		}

		/// <summary>
		/// Gets or sets the numeric data
		/// </summary> 
		/// <returns>NumericData</returns>
		public SqlDouble NumericData { get; set; }

		/// <summary>
		/// Gets or sets the date data
		/// </summary> 
		/// <returns>DateData</returns>
		public SqlDateTime DateData { get; set; }

		/// <summary>
		/// Gets or sets the StringDataId 
		/// </summary> 
		/// <returns>StringDataId</returns>
		/// <remarks>DataStringId was StringDataId in SQL DB</remarks>
		public int StringDataId { get; set; }
		/// <summary>
		/// Gets or sets the StringData
		/// </summary> 
		/// <returns>StringData</returns>
		/// <remarks>TraitString was StringData in SQL DB</remarks>
		public string StringData { get; set; }
	}
}
