/*
 * Defines the commands that ServiceDeploymentManager runs. Each subclass stores the arguments it
 * needs and, in Execute, forwards them to one manager method. Each one overrides Equals and
 * GetHashCode to decide when two commands count as the same, and ToString to give a readable
 * label. The equality rules differ: every push-deploy check equals every other one, remote checks
 * match by channel, disk deploys by drive and play-log uploads by last upload time, while a status
 * upload never equals another instance.
 */
using System;
using ZalvaTro.Base;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ContentManager.Util;
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.NetworkMonitor;

namespace ZALVATRO.ContentPlayerTasks
{
	abstract class DeploymentCommand
	{
		public abstract void Execute(ServiceDeploymentManager deploymentManager);
	}

	class CheckPushDeployCommand : DeploymentCommand
	{
		public override void Execute(ServiceDeploymentManager deploymentManager)
		{
			deploymentManager.CheckPushDeploy();
		}

		public override bool Equals(object obj)
		{
			// This command carries no data, so any two instances are equal, and the hash comes
			// from the fixed label.
			return obj is CheckPushDeployCommand;
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override string ToString()
		{
			return "Check push Deploy";
		}
	}

	class CheckRemoteDeployCommand : DeploymentCommand
	{
		internal readonly string ChannelId;
		internal bool Force { get; set; }

		public CheckRemoteDeployCommand(string channelId, bool force)
		{
			ChannelId = channelId;
			Force = force;
		}

		public override void Execute(ServiceDeploymentManager deploymentManager)
		{
			deploymentManager.CheckDeployment(ChannelId, Force);
		}

		public override bool Equals(object obj)
		{
			// Channel ids are compared through Paths.AreChannelIdsEqual, and Force is left out of
			// the comparison, so a refresh and an update for the same channel are equal.
			var other = obj as CheckRemoteDeployCommand;
			return other != null && Paths.AreChannelIdsEqual(ChannelId, other.ChannelId);
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(ChannelId, Force);
		}

		public override string ToString()
		{
			// Force true gives "Refresh on …" and false gives "Update on …".
			return (Force ? "Refresh" : "Update") + " on " + DeploymentUtil.ForWhat(ChannelId);
		}
	}

	class UploadStatusCommand : DeploymentCommand
	{
		private readonly DateTime _lastStatusUploadTimeUtc;
		private readonly StatusDataItems _itemsToUpload;
		private readonly StatusContainer _statusContainer;
		private readonly DeploymentConfiguration _deploymentConf;
		/// <summary>
		/// A new Guid for each instance makes each status upload command equal only to itself.
		/// </summary>
		private readonly Guid _uniqueId = Guid.NewGuid();

		public UploadStatusCommand(DateTime lastStatusUploadTime, StatusDataItems itemsToUpload, StatusContainer statusContainer, DeploymentConfiguration deploymentConf)
		{
			// ToUniversalTime converts a Local or Unspecified time as local time, so the stored
			// value is in UTC.
			_lastStatusUploadTimeUtc = lastStatusUploadTime.ToUniversalTime();
			_itemsToUpload = itemsToUpload;
			_statusContainer = statusContainer;
			_deploymentConf = deploymentConf;
		}

		public override void Execute(ServiceDeploymentManager deploymentManager)
		{
			// The current UTC time is read when the command runs, not when it is created.
			deploymentManager.StartStatusUploadCheck(DateTime.UtcNow, _lastStatusUploadTimeUtc, _itemsToUpload, _statusContainer, _deploymentConf);
		}

		public override bool Equals(object obj)
		{
			var other = obj as UploadStatusCommand;
			return other != null && _uniqueId == other._uniqueId;
		}

		public override int GetHashCode()
		{
			return _uniqueId.GetHashCode();
		}

		public override string ToString()
		{
			return "Upload Status";
		}
	}

	class DeployToDiskCommand : DeploymentCommand
	{
		internal readonly string Drive;

		public DeployToDiskCommand(string drive)
		{
			Drive = drive;
		}

		public override void Execute(ServiceDeploymentManager deploymentManager)
		{
			deploymentManager.StartDeployToDiskCheck(Drive);
		}

		public override bool Equals(object obj)
		{
			var other = obj as DeployToDiskCommand;
			// Drive names are compared with ordinal, case-sensitive string equality.
			return other != null && Drive == other.Drive;
		}

		public override int GetHashCode()
		{
			return Drive.GetHashCode();
		}

		public override string ToString()
		{
			return "Deploy-to-disk on " + Drive;
		}
	}

	class UploadPlayLogsCommand : DeploymentCommand
	{
		private readonly DateTime _lastUploadTimeUtc;
		private readonly DeploymentConfiguration _deploymentConf;
		
		public UploadPlayLogsCommand(DateTime lastUploadTime, DeploymentConfiguration deploymentConf)
		{
			_lastUploadTimeUtc = lastUploadTime.ToUniversalTime();
			_deploymentConf = deploymentConf;
		}

		public override void Execute(ServiceDeploymentManager deploymentManager)
		{
			deploymentManager.StartPlayLogUploadCheck(DateTime.UtcNow, _lastUploadTimeUtc, _deploymentConf);
		}

		public override bool Equals(object obj)
		{
			var other = obj as UploadPlayLogsCommand;
			// Two play-log commands are equal when their last upload times are the same instant in
			// UTC.
			return other != null && _lastUploadTimeUtc == other._lastUploadTimeUtc;
		}

		public override int GetHashCode()
		{
			return _lastUploadTimeUtc.GetHashCode();
		}

		public override string ToString()
		{
			return "Upload Play Log Files";
		}
	}
}
