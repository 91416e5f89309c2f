using System;
using System.Data.SqlTypes;
using Velviza.FRS.Database.DataCollections;
using Velviza.Frs.Database.Exceptions;

namespace Velviza.Frs.Database.Data
{
	/// <summary>
	/// Map record. Equality and hash use description, name, path and creation date only. Changing
	/// IsSelected or IsChecked never changes either one.
	/// </summary>
	public class MapInfo : IListable, ISelectable, IDisplayable, ICheckable
	{
		#region Constants

		/// <summary>
		/// Maximum Description Length.
		/// </summary>
		private const int MaximumDescriptionLength = 200;

		/// <summary>
		/// Maximum Path Length.
		/// </summary>
		private const int MaximumPathLength = 256;

		/// <summary>
		/// Maximum String Length.
		/// </summary>
		private const int MaximumStringLength = 50;

		#endregion

		#region Fields

		private string _description;
		private string _name;
		private string _path;

		#endregion

		#region Properties
		
		/// <summary>
		/// Gets or sets the name of this map.
		/// </summary>
		/// <exception cref="MapException">Invalid name length.</exception>
		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				// A name must be 1 to 50 characters long. A null value fails on Length before this
				// check runs.
				if ((value.Length > MaximumStringLength) ||
					(value.Length == 0))
				{
					throw new MapException(ResourceFetcher.GetResourceString("NameLengthError"));
				}

				_name = value;
			}
		}

		/// <summary>
		/// Gets or sets the description of this map.
		/// </summary>
		/// <exception cref="MapException">Invalid description length.</exception>
		public string Description
		{
			get
			{
				return _description;
			}

			set
			{
				// An empty description is accepted, unlike an empty name. The limit is 200
				// characters.
				if (value.Length > MaximumDescriptionLength)
				{
					throw new MapException(ResourceFetcher.GetResourceString("DescriptionLengthError"));
				}

				_description = value;
			}
		}

		/// <summary>
		/// Gets or sets the file path to where the database file is located.
		/// </summary>
		/// <exception cref="MapException">Invalid path length.</exception>
		public string Path
		{
			get
			{
				return _path;
			}

			set
			{
				// Length is checked before format, so a path that is both too long and invalid
				// reports the length error.
				if (value.Length > MaximumPathLength)
				{
					throw new MapException(ResourceFetcher.GetResourceString("FilePathLengthError"));
				}

				if (!ResourceFetcher.IsValidFilePath(value))
				{
					throw new MapException(ResourceFetcher.GetResourceString("FilePathInvalid"));
				}

				_path = value;
			}
		}

		/// <summary>
		/// Gets or sets the date and time that this map was created
		/// </summary>
		public SqlDateTime CreationDate { get; set; }

		#endregion

		#region ISelectable Implementation

		/// <summary>
		/// Gets or sets a value indicating whether this instance is selected.
		/// </summary>
		public bool IsSelected { get; set; }

		#endregion

		#region Overloaded Methods
		#region Equals

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// The exact type must match, so a subclass instance never equals a MapInfo. This keeps
			// Equals symmetric.
			if (obj.GetType() != typeof(MapInfo))
			{
				return false;
			}

			return Equals((MapInfo)obj);
		}

		public bool Equals(MapInfo other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return Equals(other._description, _description) &&
				   Equals(other._name, _name) &&
				   Equals(other._path, _path) &&
				   other.CreationDate.Equals(CreationDate);
		}

		#endregion

		#region GetHashCode

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns>A unique hash.</returns>
		public override int GetHashCode()
		{
			// unchecked lets the multiply by 397 wrap instead of throwing in a checked build. The
			// fields are mutable, so changing one after the object is stored in a hashed
			// collection moves its hash.
			unchecked
			{
				int result = (_description != null ? _description.GetHashCode() : 0);
				result = (result * 397) ^ (_name != null ? _name.GetHashCode() : 0);
				result = (result * 397) ^ (_path != null ? _path.GetHashCode() : 0);
				result = (result * 397) ^ CreationDate.GetHashCode();
				return result;
			}
		}

		#endregion

		#endregion

		#region Operators

		public static bool operator ==(MapInfo left, MapInfo right)
		{
			// The static Equals treats two nulls as equal and one null as unequal before it calls
			// the override.
			return Equals(left, right);
		}

		public static bool operator !=(MapInfo left, MapInfo right)
		{
			return !Equals(left, right);
		}

		#endregion

		#region IDisplayable Implementation

		public string DisplayName
		{
			get
			{
				// This returns null until Name has been set.
				return Name;
			}
		}

		#endregion

		#region ICheckable Implementation

		/// <summary>
		/// Gets or sets a value indicating whether this instance is checked.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is checked; otherwise, <c>false</c>.
		/// </value>
		public bool IsChecked { get; set; }

		#endregion
	}
}
