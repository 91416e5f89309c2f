using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
    /// <summary>
    ///     Data entity to hold pertinent information for a specific instance of a map.
    /// </summary>
    public class Template
    {
        // Maximum size allowed to be used in fields
        private const int MaximumStringLength = 50;
        /// <summary>
        /// These limits match the ones in Trait: names must be 1 to 50 characters and descriptions
        /// at most 200.
        /// </summary>
        private const int MaximumDescriptionLength = 200;
        private int _templateId;
        private string _name;
        private string _description;
        private int _nextSequenceNumber;

        /// <summary>
        ///     Gets or sets template id.
        /// </summary>
        /// <value>
        ///     The template id.
        /// </value>
        public int TemplateId
        {
            get
            {
                return this._templateId;
            }
            set
            {
                // Zero is rejected along with negatives, so an unset template keeps id 0 and can
                // never be given 0 again through this setter.
                if (value <= 0)
                {
                    throw new TemplateException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
                }
                this._templateId = value;
            }
        }

        /// <summary>
        ///     Gets or sets name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                // Empty names are rejected as well as long ones. A null value fails on Length with
                // a NullReferenceException before TemplateException can be thrown.
                if (value.Length > MaximumStringLength || value.Length == 0)
                {
                    throw new TemplateException(ResourceFetcher.GetResourceString("NameLengthError"));
                }

                this._name = value;
            }
        }

        /// <summary>
        ///     Gets or sets description.
        /// </summary>
        /// <value>
        ///     The description.
        /// </value>
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                // Only the upper bound is enforced here, so an empty description is allowed.
                if (value.Length > MaximumDescriptionLength)
                {
                    throw new TemplateException(ResourceFetcher.GetResourceString("DescriptionLengthError"));
                }
                this._description = value;
            }
        }

        /// <summary>
        ///     Gets or sets next sequence number.
        /// </summary>
        /// <value>
        ///     The next sequence number.
        /// </value>
        public int NextSequenceNumber
        {
            get
            {
                return this._nextSequenceNumber;
            }
            set
            {
                // Same positive-only rule as TemplateId; the field stays 0 until a value is
                // assigned.
                if (value <= 0)
                {
                    throw new TemplateException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
                }
                this._nextSequenceNumber = value;
            }
        }

        /// <summary>
        ///     Gets or sets current navigation id.
        /// </summary>
        /// <value>
        ///     The current navigation id.
        /// </value>
        public int CurrentNavigationId { get; set; }

        /// <summary>
        ///     Gets or sets current sub map id.
        /// </summary>
        /// <value>
        ///     The current sub map id.
        /// </value>
        public int CurrentSubMapId { get; set; }

        /// <summary>
        ///     Gets or sets sub plot nav id.
        /// </summary>
        /// <value>
        ///     The sub plot nav id.
        /// </value>
        public int SubPlotNavId { get; set; }
    }
}
