/*
 * Carries a request for a machine's status: a DeploymentIdentifier snapshot, an optional device
 * name and the times of the last known screenshot and status. Event-argument types wrap a request,
 * a returned MachineStatusData, or a request with the exception that failed it.
 */
using ContentManager.DataModel;
using System;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
public class MachineStatusDataRequest
{
	/// <summary>
	/// The device name defaults to null and both times to DateTime.MinValue, which is earlier than
	/// any real timestamp.
	/// </summary>
	public MachineStatusDataRequest(Machine machine)
		: this(machine, null, DateTime.MinValue, DateTime.MinValue)
	{
	}

	public MachineStatusDataRequest(Machine machine, string deviceName, DateTime lastScreenshotTime, DateTime lastStatusTime)
	{
		// The identifier copies the machine's values here, so later changes to the machine do not
		// reach this request.
		DeploymentIdentifier = new DeploymentIdentifier(machine);
		DeviceName = deviceName;
		LastScreenshotTime = lastScreenshotTime;
		LastStatusTime = lastStatusTime;
	}

	public DeploymentIdentifier DeploymentIdentifier { get; private set; }
	public string DeviceName { get; private set; }
	public DateTime LastScreenshotTime { get; private set; }
	public DateTime LastStatusTime { get; private set; }
}

public class MachineStatusDataRequestEventArgs : EventArgs
{
	public readonly MachineStatusDataRequest MachineStatusRequest;

	public MachineStatusDataRequestEventArgs(MachineStatusDataRequest statusRequest)
	{
		MachineStatusRequest = statusRequest;
	}
}

public class MachineStatusDataEventArgs : EventArgs
{
	public readonly MachineStatusData MachineWithStatus;

	public MachineStatusDataEventArgs(MachineStatusData status)
	{
		MachineWithStatus = status;
	}
}

/// <summary>
/// Deriving from the request arguments lets an error handler read the failed request next to its
/// exception.
/// </summary>
public class MachineStatusDataRequestErrorEventArgs : MachineStatusDataRequestEventArgs
{
	public readonly Exception Error;

	public MachineStatusDataRequestErrorEventArgs(MachineStatusDataRequest statusRequest, Exception error) : base(statusRequest)
	{
		Error = error;
	}
}
}
