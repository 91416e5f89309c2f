using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
	/// <summary>
	/// Ordering and ids for one template entry. Negatives are always rejected.
	/// </summary>
	public class TemplateDetails
	{
		#region Private Attributes

		private int _sortOrder;
		private int _templateId;
		private int _traitId;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the sort order which represents the position
		/// that the template appears in respect to the other templates
		/// associated with a map template.
		/// </summary>
		/// <exception cref="TemplateException">Thrown when it is set to a negative number.</exception>
		public int SortOrder
		{
			get
			{
				return _sortOrder;
			}

			set
			{
				if (value < 0)
				{
					throw new TemplateException(ResourceFetcher.GetResourceString("NegativeNumberError"));
				}

				_sortOrder = value;
			}
		}

		/// <summary>
		/// Gets or sets the template id which represents which
		/// template this object is associated with.
		/// </summary>
		/// <exception cref="TemplateException">Thrown when it is set to a negative number.</exception>
		public int TemplateId
		{
			get
			{
				return _templateId;
			}

			set
			{
				if (value < 0)
				{
					throw new TemplateException(ResourceFetcher.GetResourceString("NegativeNumberError"));
				}

				_templateId = value;
			}
		}

		/// <summary>
		/// Gets or sets the trait Id which repesents the trait
		/// associates with a particular template.
		/// </summary>
		/// <exception cref="TemplateException">Thrown when it is set to a negative or zero.</exception>
		public int TraitId
		{
			get
			{
				return _traitId;
			}

			set
			{
				// Zero is rejected here, while the other two setters accept zero. Until this is
				// set, TraitId reads 0, a value the setter never accepts.
				if (value <= 0)
				{
					throw new TemplateException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
				}

				_traitId = value;
			}
		}

		#endregion
	}
}
