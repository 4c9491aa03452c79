/*
 * Passes every argument unchanged to MessageCustom; its own type lets ProfileConfigurationControl
 * register on the default Messenger for exactly these messages.
 */
using ZalvaTro.UtilWpf.ViewModels.Dialogs;
using System;

namespace ZalvaTro.WpfBridge.Controls
{
	public class MessageCustomProfileConfiguration
		: MessageCustom
	{
		#region constructors

		public MessageCustomProfileConfiguration(
			string caption,
			string message,
			MessageButtons buttons,
			MessageImage icon,
			MessageResult defaultResult,
			Action<MessageResult> callback)
			: base(caption, message, buttons, icon, defaultResult, callback)
		{
		}

		#endregion
	}
}
