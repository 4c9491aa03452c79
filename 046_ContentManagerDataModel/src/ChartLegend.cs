/*
 * Holds a chart legend's orientation, placement and overlap flag, and writes both enums to JSON as
 * names rather than numbers. Equals, GetHashCode and Assign use exactly these three values, so two
 * legends with the same settings compare equal and hash alike.
 */
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using ZalvaTro.Base;
using ZalvaTro.Contracts;

namespace ContentManager.DataModel
{
	// The ChartLegend class.
	[Serializable]
	public class ChartLegend : BaseLevel
	{
	// The DefaultPlacement constant.
	public const ChartLegendPlacement DefaultPlacement = ChartLegendPlacement.TopMiddle;

	// The Orientation property - get, set.
	[ExternalProperty("property_orientation")]
	[JsonPropertyName("property_orientation")]
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public virtual ChartOrientation Orientation
	{
		get;
		set;
	}

	// The Placement property - get, set.
	[ExternalProperty("property_placement")]
	[JsonPropertyName("property_placement")]
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public virtual ChartLegendPlacement Placement { get; set; } = ChartLegendPlacement.TopMiddle;

	// The Overlap property - get, set.
	[ExternalProperty("property_overlap")]
	[JsonPropertyName("property_overlap")]
	public virtual bool Overlap
	{
		get;
		set;
	}
	// The Equals method.
	public override bool Equals(object obj)
	{
		var other = obj as ChartLegend;
		// Null, or any object that is not a ChartLegend, compares unequal.
		if(other == null) return false;

		return Orientation == other.Orientation
			&& Placement == other.Placement
			&& Overlap == other.Overlap;
	}
	// The GetHashCode method.
	public override int GetHashCode()
	{
		return HashHelper.GetHashCode(Orientation, Placement, Overlap);
	}
	// The Assign method.
	public override void Assign(object source)
	{
		// Assigning an instance to itself returns before the base copy runs.
		if(this == source) return;
		base.Assign(source);
		// The cast throws InvalidCastException when source is not a ChartLegend.
		var other = (ChartLegend)source;
		Orientation = other.Orientation;
		Placement = other.Placement;
		Overlap = other.Overlap;
	}
}
}
