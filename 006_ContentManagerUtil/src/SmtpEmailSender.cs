using System;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;

namespace ContentManager.Util
{
    /// <summary>
    /// One e-mail to send. Address fields hold one address or a comma-separated list; CC and BCC
    /// may be null.
    /// </summary>
    public class SmtpMessage
    {
        public SmtpMessage(string from, string to, string cc, string bcc, string subject, string body)
        {
            From = from;
            To = to;
            CC = cc;
            BCC = bcc;
            Subject = subject;
            Body = body;
        }

        public string From { get; private set; }

        public string To { get; private set; }

        public string CC { get; private set; }

        public string BCC { get; private set; }

        public string Subject { get; private set; }

        public string Body { get; private set; }
    }

    /// <summary>
    /// Sends an SmtpMessage through an SMTP server without blocking; the outcome (error or success)
    /// is reported through SendCompleted.
    /// </summary>
    public class SmtpEmailSender
    {
        public event EventHandler<AsyncCompletedEventArgs> SendCompleted;

        /// <summary>
        /// A null port uses the SMTP default (25) and a null enableSsl sends in plain text.
        /// Credentials are given to the server only when a user name is set.
        /// </summary>
        public void SendMailAsync(SmtpMessage message, string host, int? port, bool? enableSsl, string username, string password)
        {
            var mail = new MailMessage();
            mail.From = new MailAddress(message.From);
            mail.To.Add(message.To);
            if (!string.IsNullOrWhiteSpace(message.CC))
                mail.CC.Add(message.CC);
            if (!string.IsNullOrWhiteSpace(message.BCC))
                mail.Bcc.Add(message.BCC);
            mail.Subject = message.Subject;
            mail.Body = message.Body;

            var client = new SmtpClient(host, port ?? 25);
            client.EnableSsl = enableSsl ?? false;
            if (!string.IsNullOrEmpty(username))
                client.Credentials = new NetworkCredential(username, password);

            client.SendCompleted += (sender, e) =>
            {
                mail.Dispose();
                client.Dispose();
                SendCompleted?.Invoke(this, e);
            };
            client.SendAsync(mail, null);
        }
    }
}
