/*
 * Carries the machine a deployment finished for, with an error that is null by default, and a
 * web-sign flag.
 */
using ContentManager.DataModel;
using System;

namespace ZalvaTro.Deploy
{
    public class DeploymentCompleteEventArgs : EventArgs
    {
        public bool IsWebSign { get; set; }
        public readonly Machine Machine;
        public readonly DeploymentError Error;

        public DeploymentCompleteEventArgs(Machine machine, DeploymentError error = null)
        {
            Machine = machine;
            Error = error;
        }
    }
}
