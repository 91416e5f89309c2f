/*
 * Holds one trait value to save, in a slot chosen by the constructor overload, and renders it as
 * text according to the trait's type.
 */
using System;
using System.Data.SqlTypes;
using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache
{
    public class TraitSaveData
    {
        #region Instance Variable
        private readonly MapTraitTemplateInfo _trait;
        #endregion
        public TraitSaveData(double data, MapTraitTemplateInfo trait)
        {
            NumericData = data;
            _trait = trait;
        }

        /// <summary>
        /// Int and double inputs both end up in NumericData as SqlDouble. The trait's type, not the
        /// overload used, later decides how the value is printed.
        /// </summary>
        public TraitSaveData(int data, MapTraitTemplateInfo trait)
        {
            NumericData = data;
            _trait = trait;
        }

        public TraitSaveData(string data, MapTraitTemplateInfo trait)
        {
            StringData = data;
            _trait = trait;
        }

        public TraitSaveData(DateTime dateTime, MapTraitTemplateInfo trait)
        {
            DateData = dateTime;
            _trait = trait;
        }

        #region Properties
        public int SequenceNumber { get; set; }

        public SqlDouble NumericData { get; set; }

        public SqlDateTime DateData { get; set; }

        public string StringData { get; set; }

        #endregion
        #region Public Members
        public override string ToString()
        {
            // If a Double or DateTime trait's slot was left unset by the constructor, such as one
            // built from a string, the cast or Value access meets a Null Sql value and throws.
            // Types not listed give an empty string.
            switch (_trait.TraitType)
            {
                case Trait.TraitType.Int:
                    return NumericData.ToSqlInt32().ToString();
                case Trait.TraitType.Double:
                    return ((double)NumericData).ToString("N4");
                case Trait.TraitType.DateTime:
                    return SystemData.Instance.GetDateTimeString(DateData.Value);
                case Trait.TraitType.String:
                    return StringData;
            }
            return string.Empty;
        }
        #endregion
    }
}
