/*
 * Forwards RS-232 display requests to an inner IDisplayControl. That inner control is built on
 * demand as a legacy or a generic implementation. It is replaced whenever the request's
 * UseGenericDisplayControl choice no longer matches the current instance, or when
 * ReceivedNewDeployment is set. Every public command method logs, then drops requests whose
 * IsRs232DisplayType is false, and otherwise goes through GetOrCreateDisplayControl before
 * delegating. The inner control's DisplayInfoChanged and MonitorOpened events are re-raised from
 * this wrapper. Close unhooks and closes the inner control, so the next accepted request builds a
 * fresh one.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZALVATRO.ContentPlayerTasks;

public class Rs232DisplayControl : IDisplayControl
{
	/// <summary>
	/// Built lazily by GetOrCreateDisplayControl, and null until the first accepted RS-232 request
	/// and again after Close.
	/// </summary>
	private IDisplayControl _internalDisplayControl;

	/// <summary>
	/// When true, the next accepted request discards the current inner control and builds a new
	/// one. GetOrCreateDisplayControl then resets it to false.
	/// </summary>
	public bool ReceivedNewDeployment { get; set; }

	public event EventHandler<MachineDisplayInfoEventArgs> DisplayInfoChanged;

	public event EventHandler MonitorOpened;

	public void AutoAdjust(MonitorRs232Request request)
	{
		if (Logging.IsDebugEnabled)
		{
			Logging.Logger.DebugFormat("Rs232DisplayControl.AutoAdjust request={0}", request);
		}
		if (request.IsRs232DisplayType)
		{
			GetOrCreateDisplayControl(request).AutoAdjust(request);
		}
	}

	public void CloseGracefully()
	{
		Close();
	}

	public void Close()
	{
		if (Logging.IsDebugEnabled)
		{
			Logging.Logger.Debug("Rs232DisplayControl.Close");
		}
		// The field is cleared before the inner Close runs, so the wrapper stops handing out the
		// instance being shut down. Handlers are removed first so that late events from it are not
		// re-raised.
		IDisplayControl internalDisplayControl = _internalDisplayControl;
		_internalDisplayControl = null;
		if (internalDisplayControl != null)
		{
			internalDisplayControl.DisplayInfoChanged -= DisplayControl_DisplayInfoChanged;
			internalDisplayControl.MonitorOpened -= DisplayControl_MonitorOpened;
			internalDisplayControl.Close();
		}
	}

	public void HandleGenericRs232Command(MonitorRs232Request request, string setting, string value)
	{
		if (Logging.IsDebugEnabled)
		{
			Logging.Logger.DebugFormat("Rs232DisplayControl.HandleGenericRs232Command request={0}, setting={1}, value={2}", request, setting, value);
		}
		if (request.IsRs232DisplayType)
		{
			GetOrCreateDisplayControl(request).HandleGenericRs232Command(request, setting, value);
		}
	}

	public void SetMonitorVideoInput(MonitorRs232Request request, MonitorVideoInput input)
	{
		if (Logging.IsDebugEnabled)
		{
			Logging.Logger.DebugFormat("Rs232DisplayControl.SetMonitorVideoInput request={0}, input={1}", request, input);
		}
		if (request.IsRs232DisplayType)
		{
			GetOrCreateDisplayControl(request).SetMonitorVideoInput(request, input);
		}
	}

	public void SetPower(MonitorRs232Request request, bool powerOn)
	{
		if (Logging.IsDebugEnabled)
		{
			Logging.Logger.DebugFormat("Rs232DisplayControl.SetPower request={0}, powerOn={1}", request, powerOn);
		}
		if (request.IsRs232DisplayType)
		{
			GetOrCreateDisplayControl(request).SetPower(request, powerOn);
		}
	}

	public void SetVolume(MonitorRs232Request request, int volumeLevel)
	{
		if (Logging.IsDebugEnabled)
		{
			Logging.Logger.DebugFormat("Rs232DisplayControl.SetVolume request={0}, volumeLevel={1}", request, volumeLevel);
		}
		// Negative volume levels are dropped before any inner control is created or touched.
		if (request.IsRs232DisplayType && volumeLevel >= 0)
		{
			GetOrCreateDisplayControl(request).SetVolume(request, volumeLevel);
		}
	}

	public void UpdateDisplayInfo(MonitorRs232Request request)
	{
		if (Logging.IsDebugEnabled)
		{
			Logging.Logger.DebugFormat("Rs232DisplayControl.UpdateDisplayInfo request={0}", request);
		}
		if (request.IsRs232DisplayType)
		{
			GetOrCreateDisplayControl(request).UpdateDisplayInfo(request);
		}
	}

	private IDisplayControl GetOrCreateDisplayControl(MonitorRs232Request request)
	{
		_ = request.DisplayType;
		// Rebuild when there is no instance, when a new deployment arrived, or when the type
		// mismatches the request. For example, a current DisplayControlLegacy with
		// UseGenericDisplayControl true is replaced by a new DisplayControlGeneric.
		if (_internalDisplayControl == null || ReceivedNewDeployment || (request.UseGenericDisplayControl && _internalDisplayControl is DisplayControlLegacy) || (!request.UseGenericDisplayControl && _internalDisplayControl is DisplayControlGeneric))
		{
			// Closing first unhooks the old instance's events, so the wrapper never forwards
			// events from two inner controls at once.
			CloseGracefully();
			_internalDisplayControl = ((!request.UseGenericDisplayControl) ? new DisplayControlLegacy() : new DisplayControlGeneric());
			_internalDisplayControl.DisplayInfoChanged += DisplayControl_DisplayInfoChanged;
			_internalDisplayControl.MonitorOpened += DisplayControl_MonitorOpened;
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.DebugFormat("Creating IDisplayControl instance isLegacy={0}", _internalDisplayControl is DisplayControlLegacy);
			}
			// Cleared only after a rebuild, so one deployment flag causes exactly one recreation.
			ReceivedNewDeployment = false;
		}
		return _internalDisplayControl;
	}

	private void DisplayControl_DisplayInfoChanged(object sender, MachineDisplayInfoEventArgs e)
	{
		if (Logging.IsDebugEnabled)
		{
			Logging.Logger.Debug("Rs232DisplayControl.DisplayInfoChanged");
		}
		// Re-raised with this wrapper as the sender, so subscribers never see which inner
		// implementation produced the event.
		this.DisplayInfoChanged?.Invoke(this, e);
	}

	private void DisplayControl_MonitorOpened(object sender, EventArgs e)
	{
		if (Logging.IsDebugEnabled)
		{
			Logging.Logger.Debug("Rs232DisplayControl.MonitorOpened");
		}
		this.MonitorOpened?.Invoke(this, e);
	}
}
