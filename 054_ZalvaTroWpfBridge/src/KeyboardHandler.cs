namespace ZalvaTro.WpfBridge {

	using Signage.Performers;
	using static Logging;

	/// <summary>
	/// Sends a keyboard event's keys to the focused window for the player's keyboard performers:
	/// the control-key state's prefix makes its modifiers apply to the whole sequence. Errors are
	/// logged, not rethrown.
	/// </summary>
	public class KeyboardHandler
		: IKeyboardHandler {

		public void SendKeys ( KeyboardEventControlKeyState controlKeys, string keys )
		{
			try {
				System.Windows.Forms.SendKeys.Send(controlKeys.SendKeysPrefix + keys);
			}
			catch (ArgumentException ex) {
				Logger.Error($"Invalid key sequence sent with keyboard event: \"{keys}\".", ex);
			}
			catch (Exception ex) {
				Logger.Error($"Unexpected exception while sending keyboard event: \"{keys}\".", ex);
			}
		}

	} // end class

} // end namespace
