/*
 * Pairs SMTP connection settings with a message built from sender, recipients, subject and body,
 * and reports whether both are complete enough to try sending.
 */
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.Services
{
    public class NotificationMessage
    {
        public NotificationMessage(SmtpConnectionProperties connectionProperties, string fromAddress, string toAddresses, string subject, string body)
        {
            ConnectionProperties = connectionProperties;
            Message = new SmtpMessage(fromAddress, toAddresses, null, null, subject, body);
        }

        public SmtpConnectionProperties ConnectionProperties { get; private set; }

        public SmtpMessage Message { get; private set; }

        public bool IsValid
        {
            get
            {
                // Every message part must hold non-whitespace text and a host name must be set.
                // Port, credentials and the secure-connection flag are not checked here.
                return Message != null
                    && !string.IsNullOrWhiteSpace(Message.From)
                    && !string.IsNullOrWhiteSpace(Message.To)
                    && !string.IsNullOrWhiteSpace(Message.Subject)
                    && !string.IsNullOrWhiteSpace(Message.Body)
                    && ConnectionProperties != null
                    && !string.IsNullOrWhiteSpace(ConnectionProperties.Hostname);
            }
        }
    }
}
