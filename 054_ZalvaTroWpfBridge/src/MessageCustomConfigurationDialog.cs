/*
 * A configuration-dialog type derived from MessageCustom that passes every argument unchanged to
 * the base, so recipients can subscribe by this type.
 */
using ZalvaTro.UtilWpf.ViewModels.Dialogs;
using System;
using Dialogs = ZalvaTro.UtilWpf.ViewModels.Dialogs;

namespace ZalvaTro.WpfBridge
{
	public class MessageCustomConfigurationDialog : MessageCustom
	{
		public MessageCustomConfigurationDialog(string caption, string message, MessageButtons buttons, MessageImage icon, MessageResult defaultResult, Action<MessageResult> callback) 
			: base(caption, message, buttons, icon, defaultResult, callback)
		{
		}
	}
}
