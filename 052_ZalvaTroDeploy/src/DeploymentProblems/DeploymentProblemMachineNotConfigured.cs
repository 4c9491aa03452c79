/*
 * Represents a deployment problem where a player machine is not set up to play signage. It carries
 * the error message received from that machine and offers only an Ignore resolution. It reports
 * severity 10 and names the machine through DeploymentData.FindMachine each time its text is read.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Deploy.DeploymentResolutions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// Problem class that represents a player machine that's not configured.
    /// </summary>
    public class DeploymentProblemMachineNotConfigured : DeploymentProblem
    {
        public string ErrorMessage { get; } = string.Empty;

        public DeploymentProblemMachineNotConfigured(DeploymentData deployData, string errorMessage, PathIterator pathIterator, IPlayerContext context, ILevel source)
            : base(deployData, pathIterator, context, source)
        {
            ErrorMessage = errorMessage;

            // No source file applies to this problem, so the Ignore resolution receives null for
            // it.
            _possibleResolutions.Add( new DeploymentResolutionIgnore(DeploymentData, null, pathIterator, context) );
        }


        public override string ToString()
        {
            return "Player machine not configured.";
        }

        public override String Description
        {
            get
            {
                // FindMachine runs on every read, so the name shown always follows the current
                // deployment data.
                return "The player machine '" + DeploymentData.FindMachine().Name + "' is not configured to play signage:\n\n" + ErrorMessage +
                    "\n\nInstall the Channel application on that computer and open the application." +
                    "\nThis will configure the computer to play signage.";
            }
        }

        public override IList<String> GetDisplayParameters()
        {
            // Display parameters in order: machine name, error message, and the application name
            // to install.
            return new List<String> { DeploymentData.FindMachine().Name, ErrorMessage, "Channel" };
        }

        public override int Severity
        {
            get
            {
                return 10;
            }
        }
    }
}
