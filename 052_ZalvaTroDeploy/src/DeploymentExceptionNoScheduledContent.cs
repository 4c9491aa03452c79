/*
 * An exception that carries only a caller-supplied message and adds no data.
 */
using System;

namespace ZalvaTro.Deploy
{
    public class DeploymentExceptionNoScheduledContent : Exception
    {
        public DeploymentExceptionNoScheduledContent(string message)
            : base(message)
        {
        }
    }
}
