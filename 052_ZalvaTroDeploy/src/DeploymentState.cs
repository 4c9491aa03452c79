/*
 * Deployment states with fixed integer values: consecutive 0 through 9, then Ended at 100.
 */
namespace ZalvaTro.Deploy
{
	public enum DeploymentState
	{
		NotStarted = 0,
		ProblemFinder = 1,
		ProblemResolver = 2,
		MetadataPublisher = 3,
		Export = 4,
		HashValueComputer = 5,
		RemoteServerUploader = 6,
		CloudProblemFinder = 7, 
		CloudUpload = 8,
        WebSignProblemFinder = 9,
		Ended = 100
	}
}
