/*
 * Holds one string record with its own id, a text payload and a following id, checking each value
 * as it is assigned and throwing StringDataException with a localized message when a value is
 * rejected.
 */
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
    public class StringData
    {
        private const int MaxDataLength = 200;
        
        private int _stringDataId;
        private string _data;
        private int _nextStringDataId;

        public int StringDataId
        {
            get { return _stringDataId; }
            set 
            {
                if(value <= 0)
                    throw new StringDataException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));

                _stringDataId = value; 
            }
        }

        public string Data
        {
            get { return _data; }
            set 
            {
                // Up to 200 characters are accepted, and 201 throws.
                if(value.Length > MaxDataLength)
                    throw new StringDataException(ResourceFetcher.GetResourceString("StringDataLengthError"));

                _data = value; 
            }
        }

        public int NextStringDataId
        {
            get { return _nextStringDataId; }
            set 
            {
                // Zero passes here, unlike StringDataId, which must be positive.
                if(value < 0)
                    throw new StringDataException(ResourceFetcher.GetResourceString("NegativeNumberError"));

                _nextStringDataId = value; 
            }
        }
    }
}
