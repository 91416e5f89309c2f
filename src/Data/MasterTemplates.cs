namespace Velviza.Frs.Database.Data
{
    using System.Linq;
    using Velviza.Frs.Database.Exceptions;

    /// <summary>
    /// Represents a record from Master templates or from templates in a map.
    /// </summary>
    public class MasterTemplates
    {
        /// <summary>
        /// Represents the maximum length of a name string.
        /// </summary>
        private const int MaximumStringLength = 50;

        /// <summary>
        /// Represents the maximum length of a description string.
        /// </summary>
        private const int MaximumDescriptionLength = 200;
        
        /// <summary>
        /// The id of the template.
        /// </summary>
        private int _templateId;

        /// <summary>
        /// The name of the template.
        /// </summary>
        private string _name;

        /// <summary>
        /// The description of the template
        /// </summary>
        private string _description;

        /// <summary>
        /// Gets or sets the TemplateId.
        /// </summary>
        /// <exception cref="TemplateException">
        /// Thrown when the set value is zero or negative. 
        /// </exception>
        public int TemplateId
        {
            get { return _templateId; }
            set
            {                
                // Zero is rejected as well as negatives, so 1 is the smallest accepted ID. An
                // instance keeps 0 until it is assigned.
                if (value <= 0)
                {
                    throw new TemplateException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
                }
                _templateId = value;
            }
        }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        /// <exception cref="TemplateException">
        /// Thrown when the set value is empty or when the string is larger than 50 characters.
        /// </exception>
        public string Name
        {
            get { return _name; }                
            set
            { 
                // Accepts 1 to 50 characters: 50 passes, 51 and empty throw. A null value fails on
                // Length before the check and so never raises TemplateException.
                if (value.Length > MaximumStringLength || value.Length == 0)
                {
                    throw new TemplateException(ResourceFetcher.GetResourceString("NameLengthError"));
                }
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        /// <exception cref="TemplateException">
        /// Thrown when the set value has a length greater than 200 characters.
        /// </exception>
        public string Description
        {
            get { return _description; }
            set
            {                
                // Unlike Name, an empty description is allowed. 200 characters pass and 201 throw.
                // A null value fails on Length, as in Name.
                if (value.Length > MaximumDescriptionLength)
                {
                    throw new TemplateException(ResourceFetcher.GetResourceString("DescriptionLengthError"));
                }
                _description = value;
            }
        }

        /// <summary>
        /// Returns an array containimg all the properties of this class in a customizable format.
        /// </summary>
        /// <returns>
        /// An array of strings representing the fields of this Template class in a non specific format.
        /// </returns>
        public string[] ToString()
        {
            // This method takes the name ToString, which hides object.ToString. It is called only
            // through a MasterTemplates-typed reference; through object the base string version
            // runs. TemplateId is left out. The Name entry ends with a comma so the two entries
            // read as one list when joined.
            string[] properties = {
                                              string.Format("Name = '{0}',", Name),
                                              string.Format("Description = '{0}'", Description)
                                          };

            return properties;
        }
    }
}
