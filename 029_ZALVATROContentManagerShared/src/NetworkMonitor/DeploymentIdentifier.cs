/*
 * Takes a snapshot of a machine's identifying fields plus a set of player platforms derived from
 * its variables, and gives it value equality. The constructor copies the fields, then
 * SetPlayerPlatforms reads the WebMonitoring and WebOnly variables to fill Platforms. Equals
 * compares every field and the platform set without regard to order, and GetHashCode combines a
 * hash of the set with a hash of the scalar fields.
 */
using System;
using System.Collections.Generic;

using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
public class DeploymentIdentifier
{
	public DeploymentIdentifier(Machine machine)
	{
		Name = machine.Name;
		UniqueId = machine.UniqueId;
		ComputerName = machine.ComputerName;
		CustomDeploymentPath = machine.CustomDeploymentPath;
		DeploymentId = machine.DeploymentId;
		DeploymentType = machine.DeploymentType;
		// Platforms must exist before SetPlayerPlatforms runs, because that method only adds to
		// it.
		Platforms = new HashSet<PlayerPlatform>();
		SetPlayerPlatforms(machine);
	}
	public string Name { get; private set; }
	public Guid UniqueId { get; private set; }
	public string ComputerName { get; private set; }
	public string CustomDeploymentPath { get; private set; }
	public string DeploymentId { get; private set; }
	public MachineDeploymentType DeploymentType { get; private set; }
	public ISet<PlayerPlatform> Platforms { get; private set; }

	public override bool Equals(object obj)
	{
		if (obj is not DeploymentIdentifier otherIdentifier)
		{
			return false;
		}
		return UniqueId == otherIdentifier.UniqueId
			&& Name == otherIdentifier.Name
			&& ComputerName == otherIdentifier.ComputerName
			&& CustomDeploymentPath == otherIdentifier.CustomDeploymentPath
			&& DeploymentId == otherIdentifier.DeploymentId
			&& DeploymentType == otherIdentifier.DeploymentType
			&& Platforms.SetEquals(otherIdentifier.Platforms);
	}

	public override int GetHashCode()
	{
		var setHash = HashHelper.GetHashCode(Platforms);
		var otherHash = HashHelper.GetHashCode(
			UniqueId, Name, ComputerName, CustomDeploymentPath, DeploymentId, DeploymentType);
		return HashHelper.GetHashCode(setHash, otherHash);
	}

	private void SetPlayerPlatforms(Machine machine)
	{
		bool monitoring = false;
		bool webOnly = false;
		// A missing or unparsable variable leaves its flag false, since bool.TryParse yields false
		// on failure.
		if (machine.TryGetVariableValue("WebMonitoring", null, out string monitoringString))
		{
			_ = bool.TryParse(monitoringString, out monitoring);
		}
		if (machine.TryGetVariableValue("WebOnly", null, out string webOnlyString))
		{
			_ = bool.TryParse(webOnlyString, out webOnly);
		}

		// With monitoring and web-only set the result is {HtmlPage}. With monitoring but not
		// web-only it stays empty. Otherwise it gets every platform after Web except HtmlPage.
		if (monitoring)
		{
			if (webOnly)
			{
				Platforms.Add(PlayerPlatform.HtmlPage);
			}
		}
		else
		{
			foreach (PlayerPlatform platform in Enum.GetValues(typeof(PlayerPlatform)))
			{
				// This depends on the numeric order of PlayerPlatform, so any value declared at or
				// below Web is skipped.
				if (platform <= PlayerPlatform.Web
					|| platform == PlayerPlatform.HtmlPage)
				{
					continue;
				}
				Platforms.Add(platform);
			}
		}
	}
}
}
