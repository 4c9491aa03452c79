/*
 * Keeps a titled, ordered collection of ChartField items that can be persisted, copied and
 * compared by value. The items sit in a private list that the Fields setter updates through
 * ProcessListChange, while SerializableFields presents the same items as an array for XML. Assign
 * copies the title and the items, cloning each item when Cloning is set. Equals and GetHashCode
 * combine the title with a list comparison of the items.
 */
using ZalvaTro.Base;
using ZalvaTro.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	// The ChartFields class.
	[Serializable]
	public class ChartFields : BaseLevel
	{
	// The Title property - get, set.
	[ExternalProperty("property_title")]
	[JsonPropertyName("property_title")]
	public virtual string Title
	{
		get;
		set;
	}


	// The _fields class-level variable
	private IList<ChartField> _fields = new List<ChartField>();


	// The Fields property - get, set.
	[XmlIgnore()]
	[ExternalProperty("property_fields")]
	[JsonPropertyName("property_fields")]
	public virtual IEnumerable<ChartField> Fields
	{
		get => _fields;
		// A new sequence is not stored directly; ProcessListChange receives the current list and
		// the incoming items.
		set => ProcessListChange(_fields, value);
	}
	[XmlArray("Fields")]
	[JsonIgnore()]
	public virtual ChartField[] SerializableFields
	{
		// A fresh array is built on each read, so changing the array leaves Fields untouched.
		get => new List<ChartField>(Fields).ToArray();
		set => Fields = new List<ChartField>(value);
	}
	// The DependentPersistentItems property - get.
	protected override IList<ILevel> DependentPersistentItems
	{
		get
		{
			var result = new List<ILevel>(base.DependentPersistentItems);
			// Each field is reported as a dependent item after those from the base class.
			result.AddRange(Fields);
			return result;
		}
	}
	// The Assign method.
	public override void Assign(object source)
	{
		if(this == source) return;
		base.Assign(source);
		var other = (ChartFields)source;
		Fields = (Cloning ? this.CloneEnumerable(other.Fields) : other.Fields);
		Title = other.Title;
	}
	// The Equals method.
	public override bool Equals(object obj)
	{
		var other = obj as ChartFields;
		if(other == null) return false;
		// The same instance is equal without comparing the lists.
		if(this == other) return true;
		return EqualsHelpers.ObjectEquals(Title, other.Title)
			&& EqualsHelpers.ListEquals(Fields, other.Fields);
	}
	// The GetHashCode method.
	public override int GetHashCode()
	{
		return HashHelper.GetHashCode(Title, EqualsHelpers.ListGetHashCode(Fields));
	}
}
}
