/*
 * Observable ticker state: text, speed, performance and a stop request.
 */
using System.ComponentModel;

namespace Signage.Text {
	public interface ITextTicker : INotifyPropertyChanged {
		int Performance { get; }
		int Speed { get; }
		bool StopRequested { get; }
		string Text { get; }
	}
}
