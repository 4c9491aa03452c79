using System;

namespace ZalvaTro.Deploy.Exceptions
{
    /// <summary>
    /// Thrown when a scheduled item's content cannot be packaged for a deployment.
    /// </summary>
    public class DeploymentContentException : Exception
    {
        public DeploymentContentException(string message)
            : base(message)
        {
        }
    }
}
