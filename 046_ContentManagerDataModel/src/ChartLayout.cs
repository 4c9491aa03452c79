using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ZalvaTro.Base;
using ZalvaTro.Contracts;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	// The ChartLayout class.
	[Serializable]
	public class ChartLayout : BaseLevel
	{
	// The ChartLayout constructor.
	public ChartLayout()
	{
		// The default text format is cloned so that setting the fore colour below does not change
		// the shared default.
		BaseFormat = (TextFormat)FieldData.DefaultTextFieldFormat.Clone();
		BaseFormat.ForeColor = Color.Black;
	}

	// The BackColor property - get, set.
	[XmlIgnore()]
	public virtual System.Drawing.Color BackColor { get; set; } = Color.Transparent;
	// The Type property - get, set.
	[ExternalProperty("property_type")]
	public virtual ChartType Type
	{
		get;
		set;
	}
	// The NameSpecified property - get.
	[XmlIgnore()]
	public override bool NameSpecified => false;
	// The BackColorHtml property - get, set.
	[ExternalProperty("property_backgroundColor")]
	public virtual string BackColorHtml
	{
		// The HTML text form is derived from BackColor, which is XML-ignored, so the colour is
		// stored only through this text.
		get => Forms.ColorToText(BackColor);
		set => BackColor = Forms.ColorFromText(value);
	}
	// The Title property - get, set.
	[ExternalProperty("property_title")]
	public virtual string Title
	{
		get;
		set;
	}
	// The Subtitle property - get, set.
	[ExternalProperty("property_subtitle")]
	public virtual string Subtitle
	{
		get;
		set;
	}
	// The CategoryFields property - get, set.
	[ExternalProperty("property_categoryFields")]
	public virtual ChartFields CategoryFields
	{
		get;
		set;
	}

	// The ValueFields property - get, set.
	[ExternalProperty("property_valueFields")]
	public virtual ChartFields ValueFields
	{
		get;
		set;
	}
	// The BaseFormat property - get, set.
	[ExternalProperty("property_baseFormat")]
	public virtual TextFormat BaseFormat
	{
		get;
		set;
	}
	// The Legend property - get, set.
	[ExternalProperty("property_legend")]
	public virtual ChartLegend Legend
	{
		get;
		set;
	}
	// The SortRules property - get, set.
	[XmlIgnore()]
	[ExternalProperty("property_sortRules")]
	public virtual IEnumerable<EventListSortRule> SortRules { get; set; } = new List<EventListSortRule>();
	[XmlArray("SortRules")]
	public virtual EventListSortRule[] SerializableSortRules
	{
		get => new List<EventListSortRule>(SortRules).ToArray();
		// A null array throws here, since the List constructor rejects null.
		set => SortRules = new List<EventListSortRule>(value);
	}
	// The ShuffleProperties property - get, set.
	[ExternalProperty("property_shuffleProperties")]
	public virtual ShuffleProperties ShuffleProperties
	{
		get;
		set;
	}
	// The Filter property - get, set.
	[ExternalProperty("property_filter")]
	public virtual BooleanValue Filter
	{
		get;
		set;
	}

	// The FilterRules property - get, set.
	public virtual List<EventListFilterRule> FilterRules
	{
		// FilterRules holds no state of its own: reading converts Filter to rules, and writing
		// replaces Filter.
		get => BooleanValue.FiltersAsRules(Filter);
		set => Filter = BooleanValue.MigrateFilterRules(value);
	}
	// The Assign method.
	public override void Assign(object source)
	{
		if(this == source) return;
		base.Assign(source);
		var other = (ChartLayout)source;
		BackColor = other.BackColor;
		// With Cloning set, each child object is copied; otherwise it is shared by reference with
		// the source.
		BaseFormat = Cloning ? this.Clone(other.BaseFormat) : other.BaseFormat;
		CategoryFields = (Cloning ? this.Clone(other.CategoryFields) : other.CategoryFields);
		Filter = Cloning ? this.Clone(other.Filter) : other.Filter;
		Legend = Cloning ? this.Clone(other.Legend) : other.Legend;
		ShuffleProperties = Cloning ? this.Clone(other.ShuffleProperties) : other.ShuffleProperties;
		// Without cloning, this layout and the source share one sort-rule sequence.
		SortRules = Cloning ? this.CloneEnumerable(other.SortRules) : other.SortRules;
		Subtitle = other.Subtitle;
		Title = other.Title;
		Type = other.Type;
		ValueFields = (Cloning ? this.Clone(other.ValueFields) : other.ValueFields);
	}
	// The DependentPersistentItems property - get.
	protected override IList<ILevel> DependentPersistentItems
	{
		get
		{
			var result = new List<ILevel>(base.DependentPersistentItems);
			// Null children are skipped, so a partly built layout still yields a list.
			if(BaseFormat != null) result.Add(BaseFormat);
			if(CategoryFields != null) result.Add(CategoryFields);
			if(Filter != null) result.Add(Filter);
			if(Legend != null) result.Add(Legend);
			if(ShuffleProperties != null) result.Add(ShuffleProperties);
			// Sort rules are added one by one, not as a single item.
			if(SortRules != null) result.AddRange(SortRules);
			if(ValueFields != null) result.Add(ValueFields);

			return result;
		}
	}
	// The ToString method.
	public override string ToString()
	{
		List<string> fieldNames = new();
		if(CategoryFields?.Fields != null)
			fieldNames.AddRange(CategoryFields.Fields.Select(f => f.FieldName));

		if(ValueFields?.Fields != null)
			fieldNames.AddRange(ValueFields.Fields.Select(f => f.FieldName));

		// A layout of type Pie with fields A and B reads "Pie: A, B"; with no fields it reads
		// "Pie: no fields". Category names come before value names.
		return $"{Type}: {(fieldNames.Any() ? string.Join(", ", fieldNames) : "no fields")}";
	}
}
}
