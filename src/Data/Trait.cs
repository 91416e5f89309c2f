/*
 * Describes a measurable trait: its value type, size, source and default. The property setters
 * enforce limits by throwing TraitException with localized messages. The Length setter checks the
 * current default value against the new length, so Type and DefaultValue must already be set for
 * that check to apply. TypeAsText maps Type to and from localized labels, ToString flattens the
 * fields into nine text fragments, and equality and hashing cover the ten stored fields. TraitRep
 * adds a DateTime RepId to the same fields.
 */
using System;
using System.Text.RegularExpressions;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
    public class Trait
    {
        #region enums

        public enum TraitType
        {
            Int,
            Double,
            DateTime,
            String
        };

        public enum TraitDataSource
        {
            Keyboard,
            HmWeight,
            HmMoisture,
            HmTestWeight,
            HmRs232,
            Gps
        };

        #endregion Enums

        private const int MaximumStringLength = 50;
        private const int MaximumDescriptionLength = 200;

        private int _traitId;
        private string _name;
        private string _description;
        private short _length;
        private object _defaultValue;

        public int TraitId
        {
            get { return _traitId; }
            set
            {
                if (value <= 0)
                    throw new TraitException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));

                _traitId = value;
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Empty names and names over 50 characters are rejected, so 1 to 50 characters
                // pass.
                if (value.Length > MaximumStringLength || value.Length == 0)
                    throw new TraitException(ResourceFetcher.GetResourceString("NameLengthError"));

                _name = value;
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                // Empty descriptions pass; only text longer than 200 characters throws.
                if (value.Length > MaximumDescriptionLength)
                    throw new TraitException(ResourceFetcher.GetResourceString("DescriptionLengthError"));

                _description = value;
            }
        }

        public TraitType Type { get; set; }

        public short Length
        {
            get { return _length; }
            set
            {
                // Zero is allowed, but it then passes only if no default is set or the default
                // reduces to empty text below.
                if (value < 0)
                    throw new TraitException(ResourceFetcher.GetResourceString("NegativeNumberError"));


                //Test to make see the default value is longer than the set length
                if (_defaultValue != null)
                {
                    //Convert the defualt value to a string.
                    var dflt = _defaultValue.ToString();

                    //Get Sign and Decimal seperator from SystemData
                    var decimalSep = SystemData.Instance.CurrentLanguageCulture.NumberFormat.NumberDecimalSeparator;
                    var decimalNeg = SystemData.Instance.CurrentLanguageCulture.NumberFormat.NegativeSign;

                    //Remove extra zers and decimal sep. from the string.
                    var matchPattern = string.Format("^({0}0*|0*){1}",
                                        Regex.Escape(decimalNeg),
                                        Regex.Escape(decimalSep));
                    // For non-string types the text is reduced to the digits that count. A leading
                    // run of zeros, optionally after the sign, that ends at the separator is cut,
                    // and then any remaining separators and signs are removed. With '.' and '-',
                    // -0.5 becomes 5 (length 1), 12.50 becomes 1250 (length 4) and -3.5 becomes 35
                    // (length 2). String defaults are counted as they are.
                    if (Type != TraitType.String)
                    {
                        dflt = Regex.Replace(dflt, matchPattern, string.Empty, RegexOptions.Compiled);
                        dflt = dflt.Replace(decimalSep, string.Empty);
                        dflt = dflt.Replace(decimalNeg, string.Empty);
                    }

                    //Test for lengh constraint violation
                    if (dflt.Length > value)
                        throw new TraitException(ResourceFetcher.GetResourceString("TraitLengthError"));
                }

                _length = value;
            }
        }

        public short Precision { get; set; }

        public bool Repetitive { get; set; }

        public bool SystemTrait { get; set; }

        public TraitDataSource DataSource { get; set; }

        /// <summary>
        /// Assigning a default runs no check against Length; the comparison happens only when
        /// Length is next set.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
            }
        }

        /// <summary>
        /// New traits are non-repetitive and read from the keyboard until the caller changes them.
        /// </summary>
        public Trait()
        {
            Repetitive = false;
            DataSource = TraitDataSource.Keyboard;
        }

        /// <summary>
        /// Returns nine 'Field = value' fragments, all but the last ending with a comma. Text
        /// fields are wrapped in single quotes, enums are written as their short value, and
        /// booleans as 1 or 0 via Convert.ToSByte; a null Name or DefaultValue leaves empty quotes.
        /// Through an object reference, ToString still resolves to the inherited string version.
        /// </summary>
        public string [] ToString()
        {
            var strData = new string[9];

            strData[0] = "Name = '" + Name + "',";
            strData[1] = "Description = '" + Description + "',";
            strData[2] = "Type = " + (short)Type + ",";
            strData[3] = "Length = " + Length + ",";
            strData[4] = "Precision = " + Precision + ",";
            strData[5] = "Repetitive = " + Convert.ToSByte(Repetitive) + ",";
            strData[6] = "DataSource = " + (short)DataSource + ",";
            strData[7] = "DefaultValue = '" + DefaultValue + "',";
            strData[8] = "SystemTrait = " + Convert.ToSByte(SystemTrait);

            return strData;
        }

        public string TypeAsText
        {
            get
            {
                // Each known type maps to a localized resource label, and a value outside the four
                // members falls through to the fixed text below.
                switch(Type)
                {
                    case TraitType.Int:
                        return ResourceFetcher.GetResourceString("IntType");

                    case TraitType.Double:
                        return ResourceFetcher.GetResourceString("FloatType");

                    case TraitType.String:
                        return ResourceFetcher.GetResourceString("StringType");

                    case TraitType.DateTime:
                        return ResourceFetcher.GetResourceString("DateTimeType");
                }

                return "Unknown Trait Type";
            }
            set
            {
                // This reverses the getter, using culture-sensitive CompareTo against the same
                // resource labels, so a label read from TypeAsText can be assigned back; any other
                // text throws UnknownTraitTypeException.
                if (value.CompareTo(ResourceFetcher.GetResourceString("IntType")) == 0)
                {
                    Type = TraitType.Int;
                    return;
                }

                if (value.CompareTo(ResourceFetcher.GetResourceString("FloatType")) == 0)
                {
                    Type = TraitType.Double;
                    return;
                }

                if(value.CompareTo(ResourceFetcher.GetResourceString("StringType")) == 0)
                {
                    Type = TraitType.String;
                    return;
                }

                if(value.CompareTo(ResourceFetcher.GetResourceString("DateTimeType")) == 0)
                {
                    Type = TraitType.DateTime;
                    return;
                }

                var errorMessage = string.Format("Unknown trait type: '{0}'", value);
                throw new UnknownTraitTypeException(errorMessage);
            }
        }

        #region equals and hash code

        /// <summary>
        /// A equals method that takes in an object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Because of the exact-type test, through this overload two distinct TraitRep
            // instances never compare equal even with identical fields, and a Trait never equals a
            // TraitRep.
            if (obj.GetType() != typeof(Trait)) return false;
            return Equals((Trait)obj);
        }

        /// <summary>
        /// A traits equals method.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Trait other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares the ten stored fields, with object.Equals handling null names, descriptions
            // and defaults; RepId on TraitRep is not compared.
            return other._traitId == _traitId
                   && Equals(other._name, _name)
                   && Equals(other._description, _description)
                   && other._length == _length
                   && Equals(other._defaultValue, _defaultValue)
                   && Equals(other.Type, Type)
                   && other.Precision == Precision
                   && other.Repetitive.Equals(Repetitive)
                   && other.SystemTrait.Equals(SystemTrait)
                   && Equals(other.DataSource, DataSource);
        }

        /// <summary>
        /// A traits hashCode generator.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same ten fields as Equals, so equal traits hash alike, and unchecked
                // lets the multiply by 397 wrap on overflow even in a checked build. All fields
                // are settable, so changing one after a trait is stored in a hash-based collection
                // changes its hash.
                int result = _traitId;
                result = (result * 397) ^ (_name != null ? _name.GetHashCode() : 0);
                result = (result * 397) ^ (_description != null ? _description.GetHashCode() : 0);
                result = (result * 397) ^ _length.GetHashCode();
                result = (result * 397) ^ (_defaultValue != null ? _defaultValue.GetHashCode() : 0);
                result = (result * 397) ^ Type.GetHashCode();
                result = (result * 397) ^ Precision.GetHashCode();
                result = (result * 397) ^ Repetitive.GetHashCode();
                result = (result * 397) ^ SystemTrait.GetHashCode();
                result = (result * 397) ^ DataSource.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// A trait equals method.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(Trait left, Trait right)
        {
            // Calls the static object.Equals, so two nulls are equal and one null is not;
            // otherwise the virtual Equals(object) above decides, and writing == here would
            // recurse.
            return Equals(left, right);
        }

        /// <summary>
        /// A trait == NOT
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(Trait left, Trait right)
        {
            return !Equals(left, right);
        }

        #endregion

    }

    public class TraitRep : Trait
    {
        /// <summary>
        /// RepId is a timestamp rather than an int like TraitId, and it takes no part in equality
        /// or hashing.
        /// </summary>
        public DateTime RepId { get; set; }

        public TraitRep()
            : base()
        {
        }
    }
}
