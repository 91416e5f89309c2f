using System.Text.RegularExpressions;
using TraitType = Velviza.Frs.Database.Data.Trait.TraitType;

namespace Velviza.FRS.Database.Data
{
    /// <summary>
    /// Class class will determine the type of a string. 
    /// </summary>
    public class TypeDetermine
    {
        /// <summary>
        /// Only '.' and a leading '-' are recognised, and digits are required on both sides of the
        /// point, so "5." and ".5" fall through to String.
        /// </summary>
        private const string FloatMatch = "^(-)?\\d+(\\.\\d+)$";
        private const string IntMatch = "^(-)?\\d+$";
        private const string DateMatch = "^(\\d{1,2}\\/\\d{1,2}\\/\\d{4})$";
        /// <summary>
        /// A date followed by a time written as three colon-led groups, with no space between them.
        /// </summary>
        private const string DateTimeMatch = "^(\\d{1,2}\\/\\d{1,2}\\/\\d{4}(:\\d{1,2}){3})$";

        /// <summary>
        /// Determines the type of the data.
        /// </summary>
        /// <param name="strObj">String object.</param>
        /// <returns>The TraitType.</returns>
        public TraitType DetermineType(string strObj)
        {
            // One instance is reused for every cell, so results from the previous call are cleared
            // first. An empty string matches nothing and returns String with Length 0.
            Length = 0;
            Precision = 0;
            if (IsInteger(strObj)) return TraitType.Int;
            if (IsDouble(strObj)) return TraitType.Double;
            if (IsDate(strObj)) return TraitType.DateTime;

            Length = strObj.Length;
            return TraitType.String;
        }

        /// <summary>
        /// Gets the length of the data.
        /// </summary>
        /// <value>The length.</value>
        public int Length { get; private set; }

        /// <summary>
        /// Gets the precision required for storing the original string in a double value.
        /// </summary>
        /// <value>The precision.</value>
        public int Precision { get; private set; }

        private bool IsInteger(string strNumber)
        {
            var integerExpression = new Regex(IntMatch);
            if (integerExpression.IsMatch(strNumber))
            {
                Length = strNumber.Length;
                return true;
            }

            return false;
        }

        private bool IsDouble(string strNumber)
        {
            var floatExpression = new Regex(FloatMatch);
            if (floatExpression.IsMatch(strNumber))
            {
                var index = strNumber.LastIndexOf('.');
                if (index != -1)
                {
                    Precision = strNumber.Substring(index + 1).Length;
                    // Length counts the sign but not the point, so "-12.50" gives Length 5 and
                    // Precision 2.
                    Length = strNumber.Length - 1;
                    return true;
                }
            }
            return false;
        }

        private bool IsDate(string strDate)
        {
            var dateExpression = new Regex(DateMatch + "|" + DateTimeMatch);
            if (dateExpression.IsMatch(strDate))
            {
                Precision = 0;
                Length = strDate.Length;
                return true;
            }
            return false;
        }

    }
}
