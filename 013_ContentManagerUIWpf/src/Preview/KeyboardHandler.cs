/*
 * Passes keyboard events from playing content to WinForms SendKeys. It prefixes the control keys'
 * SendKeys text and logs, rather than throwing, any failure.
 */
using System;
using System.Windows.Forms;
using static Logging;
using Signage.Performers;

namespace ContentManager.UI.Wpf.Preview
{
	public class KeyboardHandler : IKeyboardHandler
	{
		public void SendKeys(KeyboardEventControlKeyState controlKeys, string keys)
		{
			try
			{
				// SendKeys throws ArgumentException for malformed key strings; both catch blocks
				// log the raw keys and let playback continue.
				System.Windows.Forms.SendKeys.Send(controlKeys.SendKeysPrefix + keys);
			}
			catch (ArgumentException ex)
			{
				Logger.Error($"Invalid key sequence sent with keyboard event: \"{keys}\".", ex);
			}
			catch (Exception ex)
			{
				Logger.Error($"Unexpected exception while sending keyboard event: \"{keys}\".", ex);
			}
		}
	}
}
