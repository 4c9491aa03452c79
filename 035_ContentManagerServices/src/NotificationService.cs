/*
 * Sends a notification email without blocking and passes the outcome on through the SendCompleted
 * event. Each send uses its own sender object, whose completion handler unhooks itself before
 * raising the event.
 */
using ContentManager.Util;
using System;
using System.ComponentModel;

namespace ContentManager.Services
{
    public class NotificationService : INotificationService
    {
        #region Events

        public event EventHandler<AsyncCompletedEventArgs> SendCompleted;

        #endregion

        public void SendMessage(NotificationMessage message)
        {
            // An incomplete message is dropped silently: nothing is sent and SendCompleted is not
            // raised, so callers waiting on the event get no signal. A null message throws here.
            if (!message.IsValid)
            {
                return;
            }

            var emailSender = new SmtpEmailSender();
            emailSender.SendCompleted += SmtpClient_SendCompleted;
            var conn = message.ConnectionProperties;
            emailSender.SendMailAsync(message.Message, conn.Hostname, conn.Port, conn.UseSecureConnection,
                                      conn.Username, conn.Password);
        }

        public void OnSendCompleted(AsyncCompletedEventArgs args)
        {
            var handler = SendCompleted;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void SmtpClient_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var smtpClient = (SmtpEmailSender)sender;
            smtpClient.SendCompleted -= SmtpClient_SendCompleted;

            OnSendCompleted(e);
        }
    }
}
