/*
 * Holds a sub-map's name, type, navigation id, database id and start and end plot positions, and
 * checks the ids and the name when they are assigned. It also tracks changes: CleanData copies the
 * six tracked values into _cleanData, IsDirty compares the live values with that copy, and
 * ResetData writes the copy back, so CleanData has to run before the other two give useful
 * answers. CompareTo sorts by whichever property CompareKey names, and a sorter sets that key
 * before each comparison. Equality and hashing use the same six values, while IsDuplicate uses a
 * looser name-or-id test.
 */
using System;
using System.Data.SqlTypes;
using Velviza.Frs.Database.DataCollections;
using Velviza.Frs.Database.Exceptions;


namespace Velviza.Frs.Database.Data
{
	/// <summary>
	/// SubMap Class 
	/// </summary> 
	public class SubMap : IKeyComparable, IDatabaseIndexable, IDataState, IDuplicateCheckable<SubMap>
	{
		public enum MapType : int { RangeRow, Trait, Identifier }

		/// <summary>
		/// Upper bound for Name: the setter accepts 1 to 50 characters, so an empty name or a
		/// 51-character name throws MapException.
		/// </summary>
		private const int MaximumStringLength = 50;

		/// <summary>
		/// Snapshot slots in a fixed order: 0 Name, 1 Type, 2 CurrentNavigationId, 3 DatabaseId, 4
		/// start position, 5 end position; IsDirty, CleanData and ResetData all rely on this order,
		/// so tracking another value means changing all three and the array size.
		/// </summary>
		private readonly object[] _cleanData;

		private int _currentNavigationId;
		private string _name;
		private int _subMapId;

		/// <summary>
		/// Performs some initialization 
		/// </summary>
		public SubMap()
		{
			// The default span runs from (1, 1) to (2, 2), and the snapshot starts empty.
			StartPlotPosition = new PlotPosition(1, 1);
			EndPlotPosition = new PlotPosition(2, 2);
			_cleanData = new object[6];
		}


		/// <summary>
		/// Performs some initialization 
		/// </summary>
		public SubMap(PlotPosition startPlotPosition, PlotPosition endPlotPosition)
		{
			StartPlotPosition = startPlotPosition;
			EndPlotPosition = endPlotPosition;
			_cleanData = new object[6];
		}

		/// <summary>
		/// Gets or sets the StartPlotPosition 
		/// </summary> 
		/// <returns>StartPlotPosition</returns>
		public PlotPosition StartPlotPosition { get; set; }
		/// <summary>
		/// Gets or sets the EndPlotPosition 
		/// </summary> 
		/// <returns>EndPlotPosition</returns>
		public PlotPosition EndPlotPosition { get; set; }
		/// <summary>
		/// Gets or sets the CurrentNavigationId 
		/// </summary> 
		/// <exception cref="SubMapException"> The specified current navigation ID is negative.</exception>
		/// <returns>CurrentNavigationId</returns>
		public int CurrentNavigationId
		{
			get { return _currentNavigationId; }
			set
			{
				// Zero is accepted and only negative values are rejected, unlike DatabaseId.
				if (value < 0)
					throw new SubMapException(ResourceFetcher.GetResourceString("NegativeNumberError"));
				_currentNavigationId =  value;
			}
		}

		/// <summary>
		/// Gets or sets the Type 
		/// </summary> 
		public MapType Type { get; set; }

		/// <summary>
		/// Gets or sets the Name 
		/// </summary> 
		/// <exception cref="MapException"> The specified name is empty or longer than 50 characters.</exception>
		/// <returns>Name</returns>
		public string Name
		{
			get{return _name;}
			set
			{
				if (value.Length > MaximumStringLength || value.Length == 0)
					throw new MapException(ResourceFetcher.GetResourceString("NameLengthError"));
				_name = value;
			}
		}

		/// <summary>
		/// Gets or sets the SubMapId 
		/// </summary> 
		/// <exception cref="SubMapException"> The specified ID is negative or zero.</exception>
		/// <returns>SubMapId</returns>
		public int DatabaseId
		{
			get{return _subMapId;}
		    set
			{
				// Zero is rejected here, so a field value of 0 means no id has been assigned yet;
				// IsDuplicate and ResetData depend on that.
				if (value <= 0)
					throw new SubMapException(ResourceFetcher.GetResourceString("ZeroOrNegativeNumberError"));
				_subMapId = value;
			}
		}

		#region Implementation of IKeyComparable

		/// <summary>
		/// Returns a value defining the greater of the objects just compared.
		/// </summary>
		/// <param name="obj">The object to compare against.</param>
		/// <returns>Integer defining the greater of the objects being compared.</returns>
		public int CompareTo(object obj)
		{
			// The other object must be a SubMap; anything else, null included, throws
			// ArgumentException.
			if (obj is SubMap)
			{
				// Only this instance's CompareKey is read. AscendingSorter sets it on both sides,
				// but a direct call uses whatever key was last given to this object.
				switch (CompareKey)
				{
					case "Name":
						return Name.CompareTo(((SubMap)obj).Name);
					case "MapType":
					case "Type":
						return Type.CompareTo(((SubMap)obj).Type);
					default:
						break;
				}
				// A null or unrecognised key ends here; "MapType" and "Type" are accepted as the
				// same key.
				throw new InvalidSortKeyException(string.Format("The specified key, {0}, is not a valid sort key for this type.", CompareKey));
			}
			throw new ArgumentException("The object is not a SubMap.", "obj");
		}

		/// <summary>
		/// Assigned by AscendingSorter before each comparison; it has no part in equality or
		/// hashing.
		/// </summary>
		public string CompareKey { get; set; }

		#endregion

		#region Implementation of IDataState

		public bool IsDirty
		{
			get
			{
				if (!Equals(_cleanData[0], Name))
					return true;
				// Until CleanData runs, slot 1 is null while Type is always a boxed enum, so a new
				// instance reports dirty.
				if (!Equals(_cleanData[1], Type))
					return true;
				if (!Equals(_cleanData[2], CurrentNavigationId))
					return true;
				if (!Equals(_cleanData[3], DatabaseId))
					return true;
				// Positions are compared through object.Equals, so the result follows
				// PlotPosition's own equality.
				if (!Equals(_cleanData[4], StartPlotPosition))
					return true;
				if (!Equals(_cleanData[5], EndPlotPosition))
					return true;

				return false;
			}
		}

		public void CleanData()
		{
			_cleanData[0] = Name;
			_cleanData[1] = Type;
			_cleanData[2] = CurrentNavigationId;
			_cleanData[3] = DatabaseId;
			// New positions are built from Range and Row, so the snapshot is not the same object
			// as the live property.
			_cleanData[4] = new PlotPosition(StartPlotPosition.Range, StartPlotPosition.Row);
			_cleanData[5] = new PlotPosition(EndPlotPosition.Range, EndPlotPosition.Row);
		}

		public void ResetData()
		{
			// Null slots are those never snapshotted and are skipped; Name goes back through its
			// setter and is validated again.
			if (_cleanData[0] != null)
				Name = _cleanData[0].ToString();
			if (_cleanData[1] != null)
				Type = (MapType)_cleanData[1];
			if (_cleanData[2] != null)
				CurrentNavigationId = ((int)_cleanData[2]);
			// Written to the field rather than through DatabaseId, so a snapshotted 0 can be
			// restored without the setter's zero check throwing.
			if (_cleanData[3] != null)
				_subMapId = ((int)_cleanData[3]);
			// New copies are made here as well, so the live property and the snapshot stay
			// separate objects and ResetData can run again.
			if (_cleanData[4] != null)
				StartPlotPosition = new PlotPosition(((PlotPosition)_cleanData[4]).Range, ((PlotPosition)_cleanData[4]).Row);
			if (_cleanData[5] != null)
				EndPlotPosition = new PlotPosition(((PlotPosition)_cleanData[5]).Range, ((PlotPosition)_cleanData[5]).Row);
		}
		#endregion

		#region Implementation of IDuplicateCheckable<SubMap>

		public bool IsDuplicate(SubMap dataItem)
		{
			// Equal names count as a duplicate even when the ids differ. Ids are compared only
			// when this instance has one: two unsaved sub-maps with id 0 named "A" and "B" are not
			// duplicates.
			if ((dataItem.Name == Name) || (DatabaseId != 0 && dataItem.DatabaseId == DatabaseId))
				return true;

			return false;
		}
		#endregion

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// An exact type match is required, so a subclass instance never equals a SubMap.
			if (obj.GetType() != typeof(SubMap)) return false;
			return Equals((SubMap)obj);
		}

		public bool Equals(SubMap other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return other._currentNavigationId == _currentNavigationId && Equals(other._name, _name) && other._subMapId == _subMapId && Equals(other.StartPlotPosition, StartPlotPosition)
				   && Equals(other.EndPlotPosition, EndPlotPosition) && Equals(other.Type, Type);
		}

		public override int GetHashCode()
		{
			// The same six values as Equals are folded in with the multiply-by-397 and xor
			// pattern, so equal objects give equal hash codes.
			int result = _currentNavigationId;
			result = (result*397) ^ (_name != null ? _name.GetHashCode() : 0);
			result = (result*397) ^ _subMapId;
			result = (result*397) ^ (StartPlotPosition != null ? StartPlotPosition.GetHashCode() : 0);
			result = (result*397) ^ (EndPlotPosition != null ? EndPlotPosition.GetHashCode() : 0);
			result = (result*397) ^ Type.GetHashCode();
			return result;
		}

		/// <summary>
		/// The static object.Equals treats two nulls as equal and one null as unequal before it
		/// calls the instance Equals.
		/// </summary>
		public static bool operator ==(SubMap left, SubMap right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(SubMap left, SubMap right)
		{
			return !Equals(left, right);
		}
	}
}
