/*
 * Reports that the target player's remote connection settings are invalid and carries the error
 * text to show the user. Ignoring is the only resolution offered, and its severity of 10 is the
 * highest among the problems here.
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
	/// Used when attempting to deploy to a player that has an invalid remote connection string.
	/// </summary>
	public class DeploymentProblemInvalidRemoteConnection : DeploymentProblem
	{
		/// <summary>
		/// Starts empty and is replaced by the constructor argument as given.
		/// </summary>
		public string ErrorMessage { get; } = string.Empty;

		public DeploymentProblemInvalidRemoteConnection(DeploymentData deployData, String errorMessage, PathIterator pathIterator, IPlayerContext context, ILevel source)
			: base(deployData, pathIterator, context, source, null)
		{
			ErrorMessage = errorMessage;
			_possibleResolutions.Add(new DeploymentResolutionIgnore(DeploymentData, null, pathIterator, context));
		}

		public override string ToString()
		{
			return "Invalid remote connection properties.";
		}

		public override string Description
		{
			get
			{
				// The machine name is looked up through FindMachine each time the text is built;
				// it is not stored.
				return "The remote deployment properties for '" + DeploymentData.FindMachine().Name + "' are not valid:" +
					"\n\n" + ErrorMessage +
					"\n\nEdit the Player or Location properties to correct the connection details.";
			}
		}

		public override IList<string> GetDisplayParameters()
		{
			return new List<string> { DeploymentData.FindMachine().Name, ErrorMessage };
		}

		public override int Severity
		{
			get { return 10; }
		}
	}
}
