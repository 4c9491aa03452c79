using System.Collections.Generic;
using System.Text.Json.Serialization;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
	/// <summary>
	/// LenientStringEnumConverter converter definition for ColumnType
	/// </summary>
	[JsonConverter(typeof(LenientStringEnumConverter<ColumnType>))]
	public enum ColumnType
	{
		/// <summary>
		/// Member names are written in JSON exactly as spelled, so renaming or changing case breaks
		/// stored data.
		/// </summary>
		boolean,
		date,
		dateTime,
		dropdown,
		media,
		number,
		text,
		time, // military time of day time
		/// <summary>
		/// The lenient converter reads text without a matching member as a fallback rather than
		/// failing.
		/// </summary>
		unknown
	}

	/// <summary>
	/// LenientStringEnumConverter converter definition for NumberControlFormat
	/// </summary>
	[JsonConverter(typeof(LenientStringEnumConverter<NumberControlFormat>))]
	public enum NumberControlFormat
	{
		textbox,
		updown,
		slider
	}

	/// <summary>
	/// LenientStringEnumConverter converter definition for MediaType
	/// </summary>
	[JsonConverter(typeof(LenientStringEnumConverter<MediaType>))]
	public enum MediaType
	{
		image,
		video,
		pdf,
		playlist,
		unknown
	}

	/// <summary>
	/// This interface defines a view model property that can return a set of all enum values for a control type.
	/// </summary>
	public interface IDefinitionValuesProvider
	{
		ISet<string> DefinitionValues { get; }
	}

	/// <summary>
	/// This interface defines a view model property that can return a list of possible values for a control type.
	/// </summary>
	public interface IPossibleValuesProvider
	{
		IList<PossibleValue> PossibleValues { get; }
	}
}
