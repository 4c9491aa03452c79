/*
 * Resolves per-player properties from variables in the player context. Create picks a map-specific
 * resolver for map players and this base resolver otherwise. Resolve runs the overridable
 * ResolveCore, which does nothing here. The helpers build variable names of the form
 * "label.suffix" and look them up in the context.
 */
#nullable enable

using System.Collections.Generic;

using ContentManager.DataModel;

using ZalvaTro.Download.Context;

using Signage.Wayfinding;

namespace Signage.Contents;

public class ContentPlayerPropertyResolver
{
	protected readonly ContentPlayer _player;
	protected readonly IPlayerContext? _context;

	protected ContentPlayerPropertyResolver(ContentPlayer player) : this(player, player.Context) { /*empty*/ }
	protected ContentPlayerPropertyResolver(ContentPlayer player, IPlayerContext? context)
	{
		_player = player;
		_context = context;
	}

	public void Resolve()
	{
		ResolveCore();
	}

	protected virtual void ResolveCore() { /*empty*/ }

	/// <summary>
	/// Tries each name in order and stops at the first one the context resolves. An empty list, or
	/// a list where no name resolves, returns false with a null result.
	/// </summary>
	protected bool TryGetStringVariable(IEnumerable<string> variableNames, out string? result)
	{
		bool success = false;
		result = null;

		foreach (string variableName in variableNames)
		{
			if (success = TryGetStringVariable(variableName, out string? variable))
			{
				result = variable;
				break;
			}
		}
		
		return success;
	}

	/// <summary>
	/// Fails without asking the context when the name is null or whitespace, or when there is no
	/// context.
	/// </summary>
	protected bool TryGetStringVariable(string? variableName, out string? result)
	{
		result = null;
		return
			!string.IsNullOrWhiteSpace(variableName)
			&& _context != null
			&& _context.TryGetVariableValue(variableName, out result);
	}

	protected static string? VariableName(ContentPlayer player, string variableNameSuffix)
	{
		return VariableName(PlayerLabel(player), variableNameSuffix);
	}

	protected static string? VariableName(string? label, string variableNameSuffix)
	{
		// For example, label "Lobby" with suffix "ScaleSystem" gives "Lobby.ScaleSystem". A blank
		// label gives null.
		return !string.IsNullOrWhiteSpace(label) ? label + "." + variableNameSuffix : null;
	}

	protected static string? PlayerLabel(ContentPlayer player)
	{
		Content content = player.Content;
		string? label = content.Label;
		
		// Falls back to the content Name when Label is null or whitespace.
		if (string.IsNullOrWhiteSpace(label))
		{
			label = content.Name;
		}

		return label;
	}

	public static ContentPlayerPropertyResolver Create(ContentPlayer player)
	{
		if (player is MapPlayer mapPlayer)
		{
			return new MapPlayerPropertyResolver(mapPlayer);
		}

		return new ContentPlayerPropertyResolver(player);
	}

}
