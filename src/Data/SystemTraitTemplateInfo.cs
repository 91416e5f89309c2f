using System;
using System.Data;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
	/// <summary>
	/// Wraps a Trait and a TemplateDetails. Properties read and write straight through to those
	/// objects, so a change made here is seen by anyone else holding the same TemplateDetails.
	/// </summary>
	public class SystemTraitTemplateInfo
	{
		#region Public Attributes

		/// <summary>
		/// Stores the system trait that this object is associated with.
		/// </summary>
		public Trait SystemTrait;

		/// <summary>
		/// Stores the system template info that is represented by this object.
		/// </summary>
		public TemplateDetails SystemTemplate;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemTraitTemplateInfo"/> class.
		/// </summary>
		/// <param name="template">The template that is associated with the trait.</param>
		/// <param name="trait">The trait that is associated with the template.</param>
		public SystemTraitTemplateInfo(TemplateDetails template, Trait trait)
		{
			// Both references must be non-null, because every property below dereferences them
			// without checking.
			if (template == null)
			{
				throw new NoNullAllowedException("template can not be null.");
			}
			if (trait == null)
			{
				throw new NoNullAllowedException("trait can not be null.");
			}

			this.SystemTemplate = template;
			this.SystemTrait = trait;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the description of the system trait.
		/// </summary>
		public string Description
		{
			get
			{
				return SystemTrait.Description;
			}
		}

		/// <summary>
		/// Gets the name of the system trait.
		/// </summary>
		public string Name
		{
			get
			{
				return SystemTrait.Name;
			}
		}

		/// <summary>
		/// Gets or sets the sort order of the system template.
		/// </summary>
		public int SortOrder
		{
			get
			{
				return SystemTemplate.SortOrder;
			}

			set
			{
				// TemplateDetails validates the value, so a negative sort order throws
				// TemplateException here.
				SystemTemplate.SortOrder = value;
			}
		}

		/// <summary>
		/// Gets the template id of the system template.
		/// </summary>
		public int TemplateId
		{
			get
			{
				return SystemTemplate.TemplateId;
			}
		}

		/// <summary>
		/// Gets the trait id of the system trait.
		/// </summary>
		public int TraitId
		{
			get
			{
				return SystemTrait.TraitId;
			}
		}

		/// <summary>
		/// Gets or sets the type of the system trait.
		/// </summary>
		/// <exception cref="UnknownTraitTypeException">Occurs when the
		/// set value is not a Integer, Float, String, or DateTime.</exception>
		public string Type
		{
			get
			{
				// A type outside the four cases yields a fixed English string. The setter matches
				// only resource strings, so that string cannot be written back.
				switch (SystemTrait.Type)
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
				// The value must equal the resource text exactly under current-culture comparison.
				// A null value throws before any match is tried.
				if (value.CompareTo(ResourceFetcher.GetResourceString("IntType")) == 0)
				{
					SystemTrait.Type = Trait.TraitType.Int;
				}
				else if (value.CompareTo(ResourceFetcher.GetResourceString("FloatType")) == 0)
				{
					SystemTrait.Type = Trait.TraitType.Double;
				}
				else if (value.CompareTo(ResourceFetcher.GetResourceString("StringType")) == 0)
				{
					SystemTrait.Type = Trait.TraitType.String;
				}
				else if (value.CompareTo(ResourceFetcher.GetResourceString("DateTimeType")) == 0)
				{
					SystemTrait.Type = Trait.TraitType.DateTime;
				}
				else
				{
					string exceptionMessage = string.Format("Unknown trait type: '{0}'", value);
					throw new UnknownTraitTypeException(exceptionMessage);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not this object
		/// is in the current template.
		/// </summary>
		public bool InTemplate { get; set; }
		#endregion
	}
}
