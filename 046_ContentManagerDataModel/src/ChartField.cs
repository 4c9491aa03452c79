using ZalvaTro.Base;
using ZalvaTro.Contracts;
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	// The ChartField class.
	[Serializable]
	public class ChartField : BaseLevel
	{
	// The DefaultName method has no logic.
	protected override string DefaultName() => null;

	// The FieldName property - get, set.
	[ExternalProperty("property_fieldName")]
	[JsonPropertyName("property_fieldName")]
	public virtual string FieldName
	{
		get;
		set;
	}

	// The Equals method.
	public override bool Equals(object obj)
	{
		// Only another ChartField can match; null or any other type compares unequal.
		var other = obj as ChartField;
		if(other == null) return false;
		// Equality rests on FieldName alone, so two fields with the same name are equal whatever
		// their base state holds.
		return EqualsHelpers.ObjectEquals(FieldName, other.FieldName);
	}
	// The GetHashCode method.
	public override int GetHashCode()
	{
		return EqualsHelpers.ObjectGetHashCode(FieldName);
	}
	// The Assign method.
	public override void Assign(object source)
	{
		// Assigning an object to itself is a no-op, which skips the base copy and the cast.
		if(this == source) return;
		base.Assign(source);
		var other = (ChartField)source;
		FieldName = other.FieldName;
	}
}
}
