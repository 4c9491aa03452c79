/*
 * Immutable pair of a short and a long message, fixed at construction and attached to a Deployment
 * through its Error property.
 */
namespace ContentManager.DataModel
{
    public class DeploymentError
    {
        public DeploymentError(string shortMessage, string longMessage)
        {
            _shortMessage = shortMessage;
            _message = longMessage;
        }

        public string ShortMessage => _shortMessage;

        public string Message => _message;

        #region Private fields

        private readonly string _shortMessage;
        private readonly string _message;

        #endregion
    }
}
