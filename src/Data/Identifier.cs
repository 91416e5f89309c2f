#region Directives

using Velviza.Frs.Database.DataCollections;
using Velviza.Frs.Database.Exceptions;
using Velviza.Frs.Database.Search;

using System;

using DisplayableInterf = Velviza.FRS.Database.DataCollections.IDisplayable;
using ListableInterf = Velviza.FRS.Database.DataCollections.IListable;
using SelectableInterf = Velviza.FRS.Database.DataCollections.ISelectable;
using CheckableInterf = Velviza.FRS.Database.DataCollections.ICheckable;

#endregion Directives

namespace Velviza.Frs.Database.Data
{
    /// <summary>
    ///     This class describes the data that is need to define a trait or an observation.  It doesn't include actual values for these
    ///     things, just the metadata.
    /// </summary>
    public class Identifier : ISearchable, IDatabaseIndexable, IDisplayable, ListableInterf, SelectableInterf, DisplayableInterf,
        CheckableInterf
    {
        #region Enums

        /// <summary>
        // These are the types used in the database to distinguish traits as integer traits, string traits, range, or row traits. 
        // The value associated with each type MUST match the index in the Database Lookup table for that specific type.  In the 
        // database it will be improbable to change that index.  And not really needed since we are using custom types for 
        // display purposes.
        /// </summary>
        public enum IdentifierType
        {
            Int = 0,
            Float = 1,
            DateTime = 2,
            String = 3,
            Range = 4,
            Row = 5,
            StdPlotId = 6,
            SubRange = 7,
            SubRow = 8
        }
        #endregion Enums

        #region Public Methods and Operators

        /// <summary>
        /// Returns three comma-terminated fragments instead of one string. Type is cast to short so
        /// the numeric lookup index shows, e.g. "Type = 3," for String.
        /// </summary>
        public string[] ToString()
        {
            string[] args = { string.Format("Name = '{0}',", Name), string.Format("Type = {0},", (short)Type), string.Format("SortOrder = {0}", SortOrder) };
            return args;
        }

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
            // Requires an exact type match, so an instance of a derived class never equals an
            // Identifier, even when every field matches.
            if (obj.GetType() != typeof(Identifier))
            {
                return false;
            }
            return Equals((Identifier)obj);
        }

        public bool Equals(Identifier other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Every stored field takes part, so two identifiers with the same name but different
            // DatabaseId or SortOrder are not equal. IsSelected and IsChecked are left out.
            return other._databaseId == _databaseId && Equals(other._displayName, _displayName) && Equals(other._name, _name)
                   && other._sortOrder == _sortOrder && Equals(other.Type, Type);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same fields Equals compares, so equal identifiers hash alike.
                // unchecked lets the multiply by 397 wrap instead of throwing. Changing any of
                // these fields while an instance is a hash key changes its hash.
                int result = _databaseId;
                result = (result * 397) ^ (_displayName != null ? _displayName.GetHashCode() : 0);
                result = (result * 397) ^ (_name != null ? _name.GetHashCode() : 0);
                result = (result * 397) ^ _sortOrder;
                result = (result * 397) ^ Type.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// object.Equals treats two nulls as equal and one null as unequal before it calls the
        /// instance Equals.
        /// </summary>
        public static bool operator ==(Identifier left, Identifier right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Identifier left, Identifier right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Test to determine whether the key can be used to search the observations saved in the database.
        /// </summary>
        /// <param name="searchKey">The actual value that will be used to search the observations</param>
        /// <returns><see langword="true" /> if the key can be used in a search; otherwise, <see langword="false" />.</returns>
        public bool IsValidSearchKey(object searchKey)
        {
            if (searchKey == null)
                return false;

            // A standard plot id accepts only int keys, while Int and Float accept int or double.
            // A double key for StdPlotId falls through to false.
            if (Type == IdentifierType.StdPlotId && searchKey is int)
                return true;

            if (Type == IdentifierType.Int || Type == IdentifierType.Float)
            {
                // The boxed type is tested exactly, so a long, float or decimal key is rejected
                // even when its value would fit.
                if (searchKey is int || searchKey is double)
                {
                    return true;
                }
            }

            if ((Type == IdentifierType.DateTime) && (searchKey is DateTime))
                return true;

            if ((Type == IdentifierType.String) && (searchKey is string))
                return true;

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this trait is searchable.
        /// </summary>
        /// <value><see langword="true" /> if this trait is searchable; otherwise, <see langword="false" />.</value>
        /// <remarks>Not all trait types are searchable.  Those that are numeric, dates/time, or text are searchable.  Catagories are not, and are handled separately.</remarks>
        public bool IsSearchable
        {
            get
            {
                // Only these four types count as searchable. Range, Row, StdPlotId and the sub
                // types return false here.
                if (Type == IdentifierType.Int || Type == IdentifierType.Float || Type == IdentifierType.DateTime || Type == IdentifierType.String)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public Type DataType
        {
            get
            {
                // Every positional type maps to int. A value outside the enum also gets int
                // through default rather than throwing.
                switch (Type)
                {
                    case IdentifierType.Int:
                    case IdentifierType.SubRange:
                    case IdentifierType.SubRow:
                        return typeof(int);
                    case IdentifierType.Range:
                    case IdentifierType.Row:
                    case IdentifierType.StdPlotId:
                        return typeof(int);
                    case IdentifierType.Float:
                        return typeof(double);
                    case IdentifierType.DateTime:
                        return typeof(DateTime);
                    case IdentifierType.String:
                        return typeof(string);
                    default:
                        return typeof(int);
                }
            }
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Shared limit for Name and DisplayName; each must be 1 to 50 characters long.
        /// </summary>
        private const int MaximumNameLength = 50;

        private int _databaseId;
        private string _displayName;
        private string _name;
        private int _sortOrder;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        ///     Gets or sets the name of the trait.  This is the string that appears in application as the name to use.  This
        ///     name should be something that is useful to the user and should be descriptive.  
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // Empty names are rejected as well as long ones. The check runs before assignment,
                // so a rejected value leaves the previous name in place.
                if ((value.Length > MaximumNameLength) || value.Length == 0)
                {
                    var error = ResourceFetcher.GetResourceString("NameLengthError");

                    throw new IdentifierException(error);
                }

                _name = value;
            }
        }

        /// <summary>
        ///     Gets or sets the type of the trait.  The trait type are string, int, row, or a range.  
        /// </summary>
        /// <value>The type.</value>
        public IdentifierType Type { get; set; }

        /// <summary>
        ///     Gets or sets the sort order value for this trait when it gets placed in a list.
        /// </summary>
        /// <value>The sort order.</value>
        /// <exception cref="IdentifierException">The property is set to a negative number.</exception>
        public int SortOrder
        {
            get
            {
                return _sortOrder;
            }

            set
            {
                // Zero is allowed here, unlike DatabaseId.
                if (value < 0)
                {
                    var error = ResourceFetcher.GetResourceString("NegativeNumberError");

                    throw new IdentifierException(error);
                }

                _sortOrder = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the display.  This is the name that is shown in the user interface.  This in not the
        /// trait database table column name.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }

            set
            {
                if ((value.Length > MaximumNameLength) || value.Length == 0)
                {
                    var error = ResourceFetcher.GetResourceString("NameLengthError");

                    throw new IdentifierException(error);
                }

                _displayName = value;
            }
        }

        /// <summary>
        /// Gets or sets the database id.  This is the row index for the trait in the trait database table.
        /// </summary>
        /// <value>The database id.</value>
        public int DatabaseId
        {
            get
            {
                return _databaseId;
            }

            set
            {
                // Only positive ids are accepted. A new instance holds 0 until this is set.
                if (value <= 0)
                {
                    var error = ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError");

                    throw new IdentifierException(error);
                }

                _databaseId = value;
            }
        }
        #endregion Public Properties

        /// <summary>
        /// Selection and check state take no part in Equals or GetHashCode.
        /// </summary>
        public bool IsSelected { get; set; }

        public bool IsChecked { get; set; }
    }
}
