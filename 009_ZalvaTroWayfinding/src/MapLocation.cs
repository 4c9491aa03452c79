using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding
{
public class MapLocation : IGraphKey, ICloneable
	{
	public const string XPropertyName = "X";
	public const string YPropertyName = "Y";

	public MapLocation()
		: this(0,0)
		{
		}

	public MapLocation(double x, double y) 
		: this(x,y, 0)
		{
		}

	public MapLocation(double x, double y, int floorIndex)
		: this(x,y, floorIndex, null)
		{
		}

	public MapLocation(double x, double y, int floorIndex, string zone)
		{
		X 			= x;
		Y 			= y;
		FloorIndex 	= floorIndex;
		Zone		= zone;
		}

	public virtual Base.PointD Position { get { return new Base.PointD(X, Y); } set { X = value.X; Y = value.Y; } }
	public virtual double X { get; set; }
	public virtual double Y { get; set; }

	public virtual int FloorIndex { get; set; }
	public virtual string Zone { get; set; }

	/// <summary>
	/// Variable names are matched without case under the current culture.
	/// </summary>
	readonly IDictionary<string,string> 		_variables 		= new Dictionary<string,string>(StringComparer.CurrentCultureIgnoreCase);

	public virtual IDictionary<string, string>	Variables
		{
		get { return _variables; }
		set
			{
			// Setting copies the entries; it does not keep the caller's dictionary. Null clears
			// all variables.
			_variables.Clear();

			if (value != null)
				{
				foreach (KeyValuePair<string, string> pair in value)
					_variables[pair.Key] = pair.Value;
				}
			}
		}

	public virtual string VariableValue(string name)
		{
		string		result = null;

		// The value is set to null if the variable is not found.
		_variables.TryGetValue(name, out result);

		return result;
		}

	public virtual bool TryGetVariableValue(string name, out string value)
		{
		return _variables.TryGetValue(name, out value);
		}

	// We need to implement these if we're to store entities of this type
	// in a set and pair them by a similar entity instance.
	public override bool Equals(object obj)
		{
		// First see if the object is of the correct type and if so
		// check for reference equality before doing anything else.

		MapLocation		that = obj as MapLocation;

		if (that == null)
			return false;

		if (ReferenceEquals(this, obj))
			return true;

		// Equal only when place and variables both match; a dictionary keyed by MapLocation can
		// therefore merge two different objects.
		return 	IsSamePlace(that) &&
				Base.EqualsHelpers.DictionaryEquals(Variables, that.Variables);
		}


	public bool IsSamePlace(MapLocation that)
		{
		if (that == null)
			throw new ArgumentNullException("that");

		// Position equality is exact on doubles, with no tolerance.
		return this.Position.Equals(that.Position) && IsSameFloorAndZone(that);
		}

	public override int GetHashCode()
		{
		return Base.HashHelper.GetHashCode(GetPlaceHashCode(), Base.HashHelper.GetHashCode(Variables));
		}

	public int GetPlaceHashCode()
		{
		return Base.HashHelper.GetHashCode(Position, FloorIndex, Zone);
		}

	public virtual bool IsSameFloor(MapLocation other)
		{
		return GraphKey.IsSameFloor(this, other);

		}

	public virtual bool IsSameZone(MapLocation other)
		{
		return GraphKey.IsSameZone(this, other);
		}

	public virtual bool IsSameFloorAndZone(MapLocation other)
		{
		return GraphKey.Matches(this, other);
		}


	public virtual bool HasVariables
		{
		get { return _variables.Any(); }
		}

	// Values are separated with ';' when the current culture uses a comma
	// as its decimal separator, otherwise with ','.
	public override string ToString()
		{
		return ToString(this.FloorIndex != 0 || !String.IsNullOrEmpty(this.Zone));
		}

	public virtual string ToString(bool includeFloor)
		{
		// Separator is picked from the currency decimal separator: "1,5;2" in comma cultures,
		// "1.5,2" otherwise.
		char		delim = (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator == ",") ? ';' : ',';

			string		result = this.Position.X.ToString() + delim + this.Position.Y.ToString();

			bool		hasZone = !String.IsNullOrEmpty(this.Zone);

			if (includeFloor || hasZone)
				{
				result += delim + this.FloorIndex.ToString();

				if (hasZone)
					result += delim + this.Zone;
				}

			return result;
		}

	// ICloneable
	public virtual object Clone()
		{
		// Variables are copied by the setter, so the clone does not share its dictionary.
		return new MapLocation(this.X, this.Y, this.FloorIndex, this.Zone)
			{
			Variables = this.Variables
			};
		}
	}	
}
