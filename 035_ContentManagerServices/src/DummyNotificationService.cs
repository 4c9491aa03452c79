/*
 * Satisfies INotificationService without sending anything: SendMessage ignores the message and
 * synchronously raises SendCompleted as a successful, uncancelled completion.
 */
using System;
using System.ComponentModel;

namespace ContentManager.Services
{
    public class DummyNotificationService : INotificationService
    {
		public event EventHandler<AsyncCompletedEventArgs> SendCompleted;

		public void SendMessage(NotificationMessage message)
        {
			SendCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, null));
        }
    }
}
