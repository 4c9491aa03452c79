/*
 * Carries a deployment status step and state to progress subscribers, identifying the target
 * either by machine or by SFTP connection properties.
 */
using System;
using ContentManager.DataModel;

namespace ZalvaTro.Deploy
{
    public class DeploymentProgressEventArgs : EventArgs
    {
        public DeploymentProgressEventArgs(DeploymentProgressEvent statusEvent, DeploymentState currentState, Machine targetDevice, string statusSubItem)
        {
            this.TargetDevice = targetDevice;
            this.StatusSubItem = statusSubItem;
            this.ConnectionProperties = null;
            this.CurrentState = currentState;
            this.StatusEvent = statusEvent;
        }

        /// <summary>
        /// Used when the target is an SFTP connection rather than a machine. TargetDevice is then
        /// null, just as the machine constructor leaves ConnectionProperties null.
        /// </summary>
        public DeploymentProgressEventArgs(DeploymentProgressEvent statusEvent, DeploymentState currentState, SftpConnectionProperties connectionProperties, string statusSubItem)
        {
            this.TargetDevice = null;
            this.StatusSubItem = statusSubItem;
            this.ConnectionProperties = connectionProperties;
            this.CurrentState = currentState;
            this.StatusEvent = statusEvent;
        }

        public readonly Machine TargetDevice;

        public readonly string StatusSubItem;

        public readonly SftpConnectionProperties ConnectionProperties;

        public readonly DeploymentState CurrentState;

        public readonly DeploymentProgressEvent StatusEvent;
    }
}
