/*
 * Sends a string of keys with the given control-key state.
 */
using ContentManager.DataModel;

namespace Signage.Performers {
	public interface IKeyboardHandler {
		void SendKeys(KeyboardEventControlKeyState controlKeys, string keys);
	}
}
