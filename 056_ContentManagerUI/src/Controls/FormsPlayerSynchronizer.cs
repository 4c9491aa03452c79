/*
 * Marshals delegates onto the wrapped control's UI thread with BeginInvoke, without waiting for
 * them to run.
 */
using System;
using System.Windows.Forms;
using ZalvaTro.Contracts.PlayerViews;

namespace ContentManager.UI.Controls;


/// <summary>
/// Provides a way to invoke delegates on the Control's thread.
/// </summary>
public class FormsPlayerSynchronizer : IPlayerSynchronizer
{
	public FormsPlayerSynchronizer( Control control )
	{
		_control = control;
	}

	readonly Control _control;

	/// <summary>
	/// BeginInvoke needs a live window handle, so callers should check this first; a disposing,
	/// disposed or handle-less control reports false.
	/// </summary>
	public bool CanInvoke => !_control.Disposing && !_control.IsDisposed && _control.IsHandleCreated;

	public void BeginInvoke( Delegate method )
	{
		_ = _control.BeginInvoke( method );
	}

	public void BeginInvoke( Delegate method, object[] args )
	{
		_ = _control.BeginInvoke( method, args );
	}

	public bool InvokeRequired => _control.InvokeRequired;
}
