using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache
{
	/// <summary>
	/// This class defines a key for the cache column drop down box.
	/// </summary>
	public class CacheKey
	{
		/// <summary>
		/// Create a <code>CacheKey</code>
		/// </summary>
		/// <param name="plotPosition">The plot position of the trait
		/// or identifier being cached</param>
		/// <param name="subPlotPosition">The sub-plot position of the trait
		/// or identifier being cached</param>
		public CacheKey(PlotPosition plotPosition, PlotPosition subPlotPosition)
		{
			PlotPosition = plotPosition;
			SubPlotPosition = subPlotPosition;
		}

		///<summary>
		/// The plot we are caching
		///</summary>
		public PlotPosition PlotPosition { get; private set;}

		///<summary>
		/// The sub-plot (trait) we are caching
		///</summary>
		public PlotPosition SubPlotPosition { get; private set; }

		/// <summary>
		/// Requires the exact runtime type, so an instance of a subclass never equals a CacheKey
		/// and equality stays symmetric for dictionary lookups.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != typeof (CacheKey)) return false;
			return Equals((CacheKey) obj);
		}

		public bool Equals(CacheKey other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// Two keys are equal only when both positions are equal by PlotPosition's own Equals;
			// null positions match only other nulls.
			return Equals(other.PlotPosition, PlotPosition)
				   && Equals(other.SubPlotPosition, SubPlotPosition);
		}

		/// <summary>
		/// The 397 multiplier keeps swapped keys apart, so plot (a) with sub-plot (b) hashes
		/// differently from plot (b) with sub-plot (a). A null position adds 0.
		/// </summary>
		public override int GetHashCode()
		{
			return ((PlotPosition != null ? PlotPosition.GetHashCode() : 0)*397)
				   ^ (SubPlotPosition != null ? SubPlotPosition.GetHashCode() : 0);
		}

		public static bool operator ==(CacheKey left, CacheKey right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(CacheKey left, CacheKey right)
		{
			return !Equals(left, right);
		}
	}
}
