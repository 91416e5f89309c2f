using System;
using System.Data;
using System.Data.SqlTypes;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
	///<summary>
	/// Info used in traits tabbed view to display available traits and traits in a template.
	///</summary>
	public class MapTraitTemplateInfo
	{
		/// <summary>
		/// The trait in this template
		/// </summary>
		public Trait MapTrait;
		/// <summary>
		/// The trait template for this trait
		/// </summary>
		public TraitTemplates MapTraitTemplate;


		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="name">The trait name</param>
		/// <param name="description">The trait description</param>
		/// <param name="traitId">The trait id</param>
		/// <param name="templateid">The template id for the trait</param>
		/// <param name="type">The trait type</param>
		/// <param name="sortOrder">The sort order in the template</param>
		/// <param name="visible">Whether this trait in the template is visible</param>
		/// <param name="editable">Whether this trait in the template is editable</param>
		public MapTraitTemplateInfo(string name, string description, int traitId, int templateid, int type, int sortOrder, bool visible, bool editable)
		{
			// The int is cast to the enum without a range check. An undefined value is stored as
			// is and later reads back as "Unknown Trait Type" from TypeAsText. Both objects get
			// the same traitId.
			MapTrait = new Trait {TraitId = traitId, Name = name, Description = description, Type = (Trait.TraitType)type};
			MapTraitTemplate = new TraitTemplates {TemplateId = templateid, TraitId = traitId,
				                                            SortOrder = sortOrder, Visible = visible, Editable = editable};
		}

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="traitTemplates">the trait template that will be accessed via the wrapper.</param>
		/// <param name="trait">The trait which will be accessed via the wrapper</param>
		public MapTraitTemplateInfo(TraitTemplates traitTemplates, Trait trait)
		{
			// Every property below reads through these two objects, so a null here would fail on
			// first access instead of at construction.
			if (traitTemplates == null)
				throw new NoNullAllowedException("traitTemplate can not be null.");
			if (trait == null)
				throw new NoNullAllowedException("trait can not be null.");

			MapTraitTemplate = traitTemplates;
			MapTrait = trait;
		}

		#region Get Set Info
		/// <summary>
		/// The description of the trait
		/// </summary>
		public string Description { get { return MapTrait.Description; } }

		/// <summary>
		/// Whether this trait in the template is editable
		/// </summary>
		public bool Editable { get { return MapTraitTemplate.Editable; } }

		/// <summary>
		/// True if this is a repeating trait (multi-entry)
		/// </summary>
		public bool IsRepetitive { get { return MapTrait.Repetitive; } }

		/// <summary>
		/// The trait name
		/// </summary>
		public string Name
		{
			get { return MapTrait.Name; }
			set
			{
				// A null or empty name is ignored without error and the existing name is kept.
				if (!string.IsNullOrEmpty(value))
					MapTrait.Name = value;
			}
		}

		/// <summary>
		/// The sort order of the trait in the template
		/// </summary>
		public int SortOrder
		{
			get { return MapTraitTemplate.SortOrder; }
			set { MapTraitTemplate.SortOrder = value; }
		}

		/// <summary>
		/// The template id for this trait
		/// </summary>
		public int TemplateId
		{
			get { return MapTraitTemplate.TemplateId; }
			set { MapTraitTemplate.TemplateId = value; }
		}

		/// <summary>
		/// The trait id
		/// </summary>
		public int TraitId { get { return MapTrait.TraitId; } }

		/// <summary>
		/// The trait type
		/// </summary>
		public Trait.TraitType TraitType { get { return MapTrait.Type; } }

		/// <summary>
		/// Gets tbe datetime representing when this trait registered as having multiple entries.
		/// </summary> 
		public SqlDateTime RepId { get { return MapTraitTemplate.RepId; } }

		/// <summary>
		/// Whether this trait in the template is visible
		/// </summary>
		public bool Visible
		{
			get { return MapTraitTemplate.Visible; }
			set { MapTraitTemplate.Visible = value; }
		}

		/// <summary>
		/// The resource string for the trait type
		/// </summary>
		public string TypeAsText
		{
			get
			{
				// The returned text is a resource string, except the fallback, which is a fixed
				// literal.
				switch (MapTrait.Type)
				{
					case Trait.TraitType.Int:
						return ResourceFetcher.GetResourceString("IntType");
					case Trait.TraitType.Double:
						return ResourceFetcher.GetResourceString("FloatType");
					case Trait.TraitType.String:
						return ResourceFetcher.GetResourceString("StringType");
					case Trait.TraitType.DateTime:
						return ResourceFetcher.GetResourceString("DateTimeType");
					default:
						return "Unknown Trait Type";
				}
			}
			set
			{
				// The value is matched against the same resource strings the getter returns, so
				// any text read from the getter maps back to the same type. The fallback literal
				// has no match and throws. A null value throws on CompareTo.
				if (value.CompareTo(ResourceFetcher.GetResourceString("IntType")) == 0)
					MapTrait.Type = Trait.TraitType.Int;
				else if (value.CompareTo(ResourceFetcher.GetResourceString("FloatType")) == 0)
					MapTrait.Type = Trait.TraitType.Double;
				else if (value.CompareTo(ResourceFetcher.GetResourceString("StringType")) == 0)
					MapTrait.Type = Trait.TraitType.String;
				else if (value.CompareTo(ResourceFetcher.GetResourceString("DateTimeType")) == 0)
					MapTrait.Type = Trait.TraitType.DateTime;
				else
				{
					// An unmatched value throws and leaves the current type unchanged.
					string exceptionText = string.Format("Unknown trait type: '{0}'", value);
					throw new UnknownTraitTypeException(exceptionText);
				}
			}
		}

		#endregion
		/// <summary>
		/// Whether the trait exists in the user's current template
		/// </summary>
		public bool InTemplate { get; set; }
	}
}
