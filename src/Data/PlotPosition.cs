/*
 * Holds a plot's range and row as an immutable pair of positive integers, with Empty standing for
 * an unset position of zero and zero. Construction validates both values through private setters.
 * Equality and hashing use both coordinates. The ordering operators require range and row to
 * agree, so two positions can be unordered.
 */
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
    public class PlotPosition
    {
        #region Fields

        private int _range;

        private int _row;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Bypasses the setters, which reject zero, so this is the only way to build the zero
        /// position; only Empty calls it.
        /// </summary>
        private PlotPosition()
        {
            _range = 0;
            _row = 0;
        }

        /// <summary>
        /// Assignment goes through the private setters, so a zero or negative range or row throws
        /// PlotPositionException; range is checked first, so when both are invalid the range error
        /// is raised.
        /// </summary>
        public PlotPosition(int range, int row)
        {
            Range = range;
            Row = row;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        public int Range
        {
            get
            {
                return _range;
            }

            // Private, so a position cannot change after construction and its hash code stays
            // stable.
            private set
            {
                if (value <= 0)
                {
                    var message = ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError");
                    throw new PlotPositionException(message);
                }

                _range = value;
            }
        }

        public int Row
        {
            get
            {
                return _row;
            }

            private set
            {
                if (value <= 0)
                {
                    var message = ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError");
                    throw new PlotPositionException(message);
                }

                _row = value;
            }
        }

        /// <summary>
        /// Returns a new instance on each call, so test for it with IsNullOrEmpty or Equals, not by
        /// reference.
        /// </summary>
        public static PlotPosition Empty
        {
            get
            {
                return new PlotPosition();
            }
        }

        #endregion Public Properties

        #region Public Methods and Operators

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires an exact type match, so a subclass instance never equals a PlotPosition
            // even with the same coordinates.
            if (obj.GetType() != typeof(PlotPosition))
            {
                return false;
            }
            return Equals((PlotPosition)obj);
        }

        public bool Equals(PlotPosition other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return other._range == _range && other._row == _row;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: range 2 and row 3 give 2*397 = 794, then 794 XOR 3 = 793.
                var result = _range;
                result = (result * 397) ^ _row;
                return result;
            }
        }

        public static bool operator ==(PlotPosition left, PlotPosition right)
        {
            // Static object.Equals returns true for two nulls and false when only one is null;
            // otherwise it calls the override above.
            return Equals(left, right);
        }

        public static bool operator !=(PlotPosition left, PlotPosition right)
        {
            return !Equals(left, right);
        }

        public static bool IsNullOrEmpty(PlotPosition plotPosition)
        {
            if (plotPosition == null)
            {
                return true;
            }
            // Zero in either coordinate counts as empty; the public constructor rejects zero, so a
            // zero here comes from Empty.
            if ((plotPosition.Range == 0) || (plotPosition.Row == 0))
            {
                return true;
            }
            return false;
        }

        public static bool operator <=(PlotPosition left, PlotPosition right)
        {
            // Both coordinates must pass, so (1,3) and (2,2) are neither <=, <, > nor >= each
            // other; operands must be non-null.
            return (left.Range <= right.Range) && (left.Row <= right.Row);
        }

        public static bool operator <(PlotPosition left, PlotPosition right)
        {
            return (left.Range < right.Range) && (left.Row < right.Row);
        }

        public static bool operator >(PlotPosition left, PlotPosition right)
        {
            return (left.Range > right.Range) && (left.Row > right.Row);
        }

        public static bool operator >=(PlotPosition left, PlotPosition right)
        {
            return (left.Range >= right.Range) && (left.Row >= right.Row);
        }
        #endregion Public Methods and Operators
    }
}
