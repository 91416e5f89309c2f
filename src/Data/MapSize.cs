/*
 * Stores a map's grid size as ranges deep by rows wide and compares sizes by value. Both setters
 * reject zero or negative counts with a MapSizeException whose message comes from a resource
 * string. The constructor assigns through those setters, so an instance never holds a non-positive
 * size. Equality and hashing use both fields, and the operators go through the static
 * object.Equals, which settles null on either side before calling the override.
 */
using Velviza.Frs.Database.Exceptions;


namespace Velviza.Frs.Database.Data
{
    /// <summary>
    /// Container class for storing the rows and ranges of a map.
    /// </summary>
    public class MapSize
    {
        private int _rangesDeep;
        private int _rowsWide;

        /// <summary>
        /// Gets/Sets the number of labeled ranges deep this grid contains.
        /// </summary>
        public int RangesDeep
        {
            get { return _rangesDeep; }
            set
            {
                if (value <= 0)
                {
                    throw new MapSizeException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
                }

                _rangesDeep = value; 
            }
        }

        /// <summary>
        /// Gets/Sets the number of numbered rows wide this grid contains.
        /// </summary>
        public int RowsWide
        {
            get { return _rowsWide; }
            set
            {
                if (value <= 0)
                {
                    throw new MapSizeException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
                }

                _rowsWide = value; 
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MapSize(int rangesDeep, int rowsWide)
        {
            this.RangesDeep = rangesDeep;
            this.RowsWide = rowsWide;
        }

        public bool Equals(MapSize other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other._rangesDeep == _rangesDeep && other._rowsWide == _rowsWide;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type check, so an instance of a derived type never equals a MapSize.
            if (obj.GetType() != typeof(MapSize)) return false;
            return Equals((MapSize)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 makes swapped sizes hash differently: 2 by 3 gives 794 ^ 3 =
                // 793, while 3 by 2 gives 1191 ^ 2 = 1189. Unchecked lets large values wrap even
                // under overflow checking.
                return (_rangesDeep*397) ^ _rowsWide;
            }
        }

        public static bool operator ==(MapSize left, MapSize right)
        {
            // Two nulls are equal, one null is unequal, and otherwise Equals(object) decides.
            return Equals(left, right);
        }

        public static bool operator !=(MapSize left, MapSize right)
        {
            return !Equals(left, right);
        }
    }
}
