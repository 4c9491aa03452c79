/*
 * Sends NotificationMessage objects and raises SendCompleted with AsyncCompletedEventArgs when a
 * send is done.
 */
using System;
using System.ComponentModel;

namespace ContentManager.Services
{
    public interface INotificationService
    {
        void SendMessage(NotificationMessage message);

        event EventHandler<AsyncCompletedEventArgs> SendCompleted;
    }
}
