/*
 * Resolves a map player's coordinate systems from context variables and floor data. ResolveCore
 * first sets the default system from "<label>.ScaleSystem" or, failing that, from the content's
 * ScaleSystemVariableName variable. It then handles each floor index n by trying
 * "<label>.ScaleSystemn" and falling back to that floor's expression in the floor data. Each text
 * is parsed by CoordinateSystemExpression. A parse failure logs a warning and leaves that system
 * unchanged.
 */
#nullable enable

using System;
using System.Linq;

using ZalvaTro.Download.Context;
using ZalvaTro.Wayfinding;

using ContentManager.DataModel;

using Signage.Wayfinding;

namespace Signage.Contents;

public class MapPlayerPropertyResolver : ContentPlayerPropertyResolver
{
	/// <summary>
	/// Floor lookups append the floor index to this suffix, for example "ScaleSystem0".
	/// </summary>
	private const string ScaleSystemPropertyName = "ScaleSystem";


	public MapPlayerPropertyResolver(MapPlayer player) : base(player) { /*empty*/ }
	public MapPlayerPropertyResolver(MapPlayer player, IPlayerContext context) : base(player, context) { /*empty*/ }


	/// <summary>
	/// This cast holds because both constructors accept only a MapPlayer.
	/// </summary>
	private MapPlayer TypedPlayer => (MapPlayer) _player;
	private ContentManager.DataModel.FloorData? FloorData => TypedPlayer.TypedContent.FloorData;

	protected override void ResolveCore()
	{
		base.ResolveCore();

		if (TryGetDefaultCoordinateSystemDefinition(out CoordinateSystemDefinition? definition))
		{
			TypedPlayer.CoordinateSystems.Default = new CoordinateSystem(definition);
		}

		ResolveFloorCoordinateSystems();
	}


	#region Coordinate systems

	private bool TryGetDefaultCoordinateSystemDefinition(out CoordinateSystemDefinition? result)
	{
		result = null;

		// The array order sets precedence, with the label-based name checked first. Either entry
		// may be null, and the string lookup then treats it as not found.
		string[] variableNames =
			[
				VariableName(TypedPlayer, ScaleSystemPropertyName),
				TypedPlayer.TypedContent.ScaleSystemVariableName
			];

		//If no variables that start with "ScaleSystem" have been set, we're done here.
		if (!TryGetStringVariable(variableNames, out string? variableText))
		{
			return false;
		}

		CoordinateSystemExpression expr = new CoordinateSystemExpression(variableText);

		if (!expr.TryCreateDefinition(out result))
		{
			Logging.Logger.Warn("Error parsing coordinate system text \"" + variableText + "\".");
			return false;
		}

		return true;
	}


	#region Floor coordinate systems

	private void ResolveFloorCoordinateSystems()
	{
		// Floor indexes follow the order of FloorUrls, so index 0 is the first URL.
		for (int ndx = 0; ndx < TypedPlayer.TypedContent.FloorUrls.Count(); ndx++)
		{
			ResolveFloorCoordinateSystem(ndx);
		}
	}

	private void ResolveFloorCoordinateSystem(int floorIndex)
	{
		if (TryGetFloorCoordinateSystemDefinition(floorIndex, out CoordinateSystemDefinition? definition))
		{
			TypedPlayer.CoordinateSystems[floorIndex] = new CoordinateSystem(definition);
		}
	}

	private bool TryGetFloorCoordinateSystemDefinition(int floorIndex, out CoordinateSystemDefinition? result)
	{
		// The variable wins over floor data. Floor data is also consulted when the variable exists
		// but fails to parse, because the first call then returns false.
		return
			TryGetFloorCoordinateSystemDefinitionFromVariable(floorIndex, out result)
			|| TryGetFloorCoordinateSystemDefinitionFromFloorData(floorIndex, out result);
	}

	private bool TryGetFloorCoordinateSystemDefinitionFromVariable(int floorIndex, out CoordinateSystemDefinition? result)
	{
		// For example, label "Lobby" and floor 2 give "Lobby.ScaleSystem2". A blank label gives
		// null, so the lookup fails.
		string? variableName = VariableName(TypedPlayer, ScaleSystemPropertyName + floorIndex);

		if (!TryGetStringVariable(variableName, out string? variableText))
		{
			result = null;
			return false;
		}

		CoordinateSystemExpression expr = new CoordinateSystemExpression(variableText);

		if (!expr.TryCreateDefinition(out result))
		{
			Logging.Logger.WarnFormat("Error parsing coordinate system text \"{0}\" from variable \"{1}\".", variableText, variableName);
			return false;
		}

		return true;
	}

	private bool TryGetFloorCoordinateSystemDefinitionFromFloorData(int floorIndex, out CoordinateSystemDefinition? result)
	{
		// Assumes FloorData is present. A null expression means this floor defines no coordinate
		// system.
		string? scalesFileExpr = FloorData!.GetCoordinateSystemExpr(floorIndex);

		if (scalesFileExpr == null)
		{
			result = null;
			return false;
		}

		CoordinateSystemExpression expr = new CoordinateSystemExpression(scalesFileExpr);

		if (!expr.TryCreateDefinition(out result))
		{
			Logging.Logger.WarnFormat("Error parsing coordinate system text \"{0}\" from floor data, floor index \"{1}\".", scalesFileExpr, floorIndex);
			return false;
		}

		return true;
	}

	#endregion

	#endregion

}
