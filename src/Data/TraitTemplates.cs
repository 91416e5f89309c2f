using System.Data.SqlTypes;

using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data {
    /// <summary>
    /// Class <see cref="TraitTemplates"/> contains a set of properties that define the traits contained in the templates
    /// </summary>
    public class TraitTemplates {
        /// <summary>
        /// These fields start at 0, so a new instance reports SortOrder, TemplateId and TraitId as
        /// 0 until they are set, even though the id setters reject 0.
        /// </summary>
        private int _sortOrder;
        private int _templateId;
        private int _traitId;
        /// <summary>
        /// RepId is not validated. Any SqlDateTime, including SqlDateTime.Null, is accepted.
        /// </summary>
        private SqlDateTime _repId;

        /// <summary>
        /// Gets or sets a value indicating if the trait is editable in the field.
        /// </summary>
        public bool Editable { get; set; }

        /// <summary>
        /// Gets or sets the record id/version for the Template. 
        /// </summary>
        public SqlDateTime RepId {
            get { return _repId; }
            set { this._repId = value; }
        }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <exception cref="TemplateException">Thrown when setting the sort order to a negative number.</exception>
        public int SortOrder {
            get {
                return _sortOrder;
            }
            set {
                // Zero is a valid sort order, and only values below 0 are rejected. A rejected
                // value leaves the previous sort order in place.
                if ( value < 0 ) {
                    throw new Velviza.Frs.Database.Exceptions.TemplateException ( ResourceFetcher.GetResourceString ( "NegativeNumberError" ) );
                }
                this._sortOrder = value;
            }
        }

        /// <summary>
        /// Gets or sets the template id associated with this template.
        /// </summary>
        /// <exception cref="TemplateException">Thrown when setting the value to a zero or negative number.</exception>
        public int TemplateId {
            get {
                return _templateId;
            }
            set {
                // Ids must be at least 1, so 0 is rejected along with negatives. A rejected value
                // leaves the previous id in place.
                if ( value <= 0 ) {
                    throw new Velviza.Frs.Database.Exceptions.TemplateException ( ResourceFetcher.GetResourceString ( "ZeroOrNegativeNumberError" ) );
                }
                this._templateId = value;
            }
        }

        /// <summary>
        /// Gets or sets the trait id associated with this trait.
        /// </summary>
        /// <exception cref="TemplateException">Thrown when setting the value to a zero or negative number.</exception>
        public int TraitId {
            get {
                return _traitId;
            }
            set {
                // Same rule as TemplateId: only values of 1 or more are stored.
                if ( value <= 0 ) {
                    throw new Velviza.Frs.Database.Exceptions.TemplateException ( ResourceFetcher.GetResourceString ( "ZeroOrNegativeNumberError" ) );
                }
                this._traitId = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the Trait is visible in the field.
        /// </summary>
        public bool Visible { get; set; }
    }
}
