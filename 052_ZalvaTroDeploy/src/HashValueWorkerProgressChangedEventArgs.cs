/*
 * Carries progress data: either the name of an entity together with its SFTP connection
 * properties, or just a DeploymentProgressEvent such as a state change.
 */
using System;
using ContentManager.DataModel;

namespace ZalvaTro.Deploy
{
    public class HashValueWorkerProgressChangedEventArgs : EventArgs
    {
        public readonly string EntityName;

        public readonly SftpConnectionProperties ConnectionProperties;

        public readonly DeploymentProgressEvent ProgressEvent = DeploymentProgressEvent.Executing;

        public HashValueWorkerProgressChangedEventArgs(string entityName, SftpConnectionProperties connectionProperties)
        {
            EntityName = entityName;
            ConnectionProperties = connectionProperties;
        }

        /// <summary>
        /// This constructor leaves EntityName and ConnectionProperties null, while the other one
        /// keeps ProgressEvent at Executing.
        /// </summary>
        public HashValueWorkerProgressChangedEventArgs(DeploymentProgressEvent progressEvent)
        {
            ProgressEvent = progressEvent;
        }
    }
}
