using System.Data.SqlTypes;

using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data {
    /// <summary>
    /// Class <see cref="TraitData"/> contains a set of properties that define the TraitData table. This table contains values for traits on field maps.
    /// No string values are set in this entity.
    /// </summary>
    /// <remarks>
    /// String values are set via the <see cref="StringTraitData"/>.</remarks>
    public class TraitData {
        /// <summary>
        /// The first three ids stay 0 until assigned, and their setters never accept 0 again;
        /// _subPlotId may stay 0. NumericData, DateData and RepId stay in their SQL null state when
        /// not set.
        /// </summary>
        private int _traitDataId;
        private int _plotId;
        private int _traitId;
        private int _subPlotId;

        /// <summary>
        /// Gets or sets the date time of the data value be set with.
        /// </summary>
        /// <remarks>
        /// The type of <see cref="Trait"/> the data value will be set with must be <see cref="Trait.TraitType.Date"/>.
        /// </remarks>
        public SqlDateTime DateData { get; set; }

        /// <summary>
        /// Gets or sets the as of date of the values.
        /// </summary>
        public SqlDateTime RepId { get; set; }

        /// <summary>
        /// Gets or sets the numeric data value of the trait.
        /// </summary>
        /// <remarks>
        /// The type of <see cref="Trait"/> the data value will be set with must be <see cref="Trait.TraitType.Numeric"/>.
        /// </remarks>
        public SqlDouble NumericData { get; set; }

        /// <summary>
        /// Gets or sets the plotid associated with this data value.
        /// </summary>
        /// <exception cref="TraitException">Thrown when setting the plot value to a zero or negative number.</exception>
        public int PlotId {
            get {
                return _plotId;
            }
            set {
                // The plot id must be positive; 0 or below throws TraitException, so it cannot be
                // reset to the unset value.
                if ( value <= 0 ) {
                    throw new Velviza.Frs.Database.Exceptions.TraitException ( ResourceFetcher.GetResourceString ( "ZeroOrNegativeNumberError" ) );
                }
                this._plotId = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the record has been exported from the Field.
        /// </summary>
        public bool Exported { get; set; }

        /// <summary>
        /// Gets or sets the trait data id for the value. Once assigned this does not change.
        /// </summary>
        /// <exception cref="TraitException">Thrown when setting the value to a zero or negative number.</exception>
        public int TraitDataId {
            get {
                return _traitDataId;
            }
            set {
                // Import leaves this unset on insert and fills it from the stored record only
                // after a DuplicateRecordException.
                if ( value <= 0 ) {
                    throw new Velviza.Frs.Database.Exceptions.TraitException ( ResourceFetcher.GetResourceString ( "ZeroOrNegativeNumberError" ) );
                }
                this._traitDataId = value;
            }
        }

        /// <summary>
        /// Gets or sets the trait id associated with this data value.
        /// </summary>
        /// <exception cref="TraitException">Thrown when setting the value to a zero or negative number.</exception>
        public int TraitId {
            get {
                return _traitId;
            }
            set {
                // The trait must already have a positive database id, such as the one
                // AddTraitRecord returns in Import; an unsaved trait's id of 0 throws here.
                if ( value <= 0 ) {
                    throw new Velviza.Frs.Database.Exceptions.TraitException ( ResourceFetcher.GetResourceString ( "ZeroOrNegativeNumberError" ) );
                }
                this._traitId = value;
            }
        }

        /// <summary>
        /// Gets or sets the sequence number of the data value.
        /// </summary>
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the type of trait this data value id associated with.
        /// </summary>
        /// <remarks>
        /// <para><see cref="Trait.TraitType.Date"/> sets the <see cref="TraitData.DateData"/>.</para>
        /// <para><see cref="Trait.TraitType.Numeric"/> sets the <see cref="TraitData.NumericData"/>.</para>
        /// <para><see cref="Trait.TraitType.String"/> sets the <see cref="TraitData.StringDataId"/>.</para>
        /// </remarks>
        public Trait.TraitType Type { get; set; }

        /// <summary>
        /// Gets or sets the value of the string data. This value is an id to the <see cref="StringTraitData"/> class.
        /// </summary>
        public int StringDataId { get; set; }

        /// <summary>
        /// Gets or sets the sub plot id associated with this data value. Only relevent if the map is a sub map collection and a sub plot
        /// is selected for the associated map.
        /// </summary>
        /// <exception cref="TraitException">Thrown when setting the value to a negative number.</exception>
        public int SubPlotId {
            get {
                return _subPlotId;
            }
            set {
                // Unlike the other ids, 0 is accepted and only negatives throw; 0 is the value
                // when no sub plot is set.
                if ( value < 0 ) {
                    throw new Velviza.Frs.Database.Exceptions.TraitException ( ResourceFetcher.GetResourceString ( "NegativeNumberError" ) );
                }
                _subPlotId = value;
            }
        }
    }
}
