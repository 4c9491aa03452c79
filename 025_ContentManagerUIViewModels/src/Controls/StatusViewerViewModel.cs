/*
 * Collects status strings that arrive as StatusMessage on the messenger channel named by the
 * layout settings, and shows them through Status. Each message adds or removes one string keyed by
 * its Id. While more than one string is held, a thread-pool timer rotates Status through them
 * every two seconds. Otherwise the timer is stopped and Status shows the single remaining string,
 * or null. The message handler, the timer callback and Cleanup all lock the same layout settings
 * object, because the timer runs off the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Controls
{
	public class StatusViewerViewModel : MvvmViewModelBase
	{
		private readonly LayoutSettings _layoutSettings;
		/// <summary>
		/// Maps each message Id to its text, so that a removal message can find which string to
		/// drop from _statuses.
		/// </summary>
		private readonly IDictionary<Guid, string> _cache = new Dictionary<Guid, string>();
		private readonly IList<string> _statuses = new List<string>();
		private int _currentIndex;
		private Timer _timer;
		private string _status;

		public StatusViewerViewModel(LayoutSettings settings)
		{
			_layoutSettings = settings ?? throw new ArgumentNullException(nameof(settings));
			Messenger.Register<StatusViewerViewModel, StatusMessage, Guid>(this, _layoutSettings.MessengerId, (r, m) => r.HandleStatusMessage(m));
		}

		public string Status { get => _status; set => SetProperty(ref _status, value); }

		public override void Cleanup()
		{
			StopTimer();
			Messenger.UnregisterAll(this);
			base.Cleanup();
		}

		private void StartTimer()
		{
			lock (_layoutSettings)
			{
				if (_timer == null)
				{
					// Starts at -1 because the timer's due time of 0 fires the first tick at once,
					// and that tick advances to index 0.
					_currentIndex = -1;
					_timer = new Timer(TimerFired, null, 0, (int) TimeSpan.FromSeconds(2).TotalMilliseconds);
				}
			}
		}

		private void TimerFired(object state)
		{
			lock (_layoutSettings)
			{
				// A tick queued before StopTimer took the lock finds _timer null here and changes
				// nothing.
				if (_timer == null || _statuses.Count == 0)
				{
					return;
				}

				++_currentIndex;
				// Wraps around: with three statuses, index 2 advances to 3 and resets to 0.
				if (_currentIndex >= _statuses.Count)
				{
					_currentIndex = 0;
				}

				Status = _statuses[_currentIndex];
			}
		}

		private void StopTimer()
		{
			lock (_layoutSettings)
			{
				if (_timer != null)
				{
					_timer.Change(Timeout.Infinite, Timeout.Infinite);
					_timer.Dispose();
					_timer = null;
				}

				Status = _statuses.FirstOrDefault();
			}
		}

		private void HandleStatusMessage(StatusMessage message)
		{
			lock (_layoutSettings)
			{
				// Duplicate Ids and blank texts are ignored. A removal for an unknown Id is also
				// ignored.
				if (message.AddStatus && !_cache.ContainsKey(message.Id) && !String.IsNullOrWhiteSpace(message.Status))
				{
					_cache.Add(message.Id, message.Status);
					_statuses.Add(message.Status);
				}
				else if (!message.AddStatus && _cache.ContainsKey(message.Id))
				{
					// List.Remove drops only the first equal string, so two Ids with the same text
					// leave one copy behind.
					_statuses.Remove(_cache[message.Id]);
					_cache.Remove(message.Id);
				}

				if (_statuses.Count > 1)
				{
					StartTimer();
				}
				else
				{
					StopTimer();
				}
			}
		}
	}
}
