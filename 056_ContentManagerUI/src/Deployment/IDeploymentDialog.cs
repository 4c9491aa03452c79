/*
 * Holds a deployment dialog's scheduling choices: play immediately or at a given time, and how an
 * interruption restarts.
 */
using System;
using static ContentManager.DataModel.DeploymentData;

namespace ContentManager.UI.Deployment
{
    internal interface IDeploymentDialog
    {
        bool PlayContentImmediately { get; set; }
        DateTime PlayContentWhen { get; set; }
        RestartBehavior InterruptionBehavior { get; set; }
    }
}
