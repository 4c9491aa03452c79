/*
 * Event data for a deployment failure, recording the message, the exception and the state the
 * failure occurred in.
 */
using System;

namespace ZalvaTro.Deploy
{
    public class DeploymentErrorEventArgs : EventArgs
    {
        public readonly string Message;
        public readonly Exception Error;
        public readonly DeploymentState CurrentState;
        /// <summary>
        /// Writable, unlike the other fields; DeploymentExporter always passes false here.
        /// </summary>
        public bool CanContinue;

        public DeploymentErrorEventArgs(string message, Exception error, DeploymentState currentState, bool canContinue)
            : base()
        {
            this.Message = message;
            this.Error = error;
            this.CurrentState = currentState;
            this.CanContinue = canContinue;
        }
    }
}
