using System.Collections.Generic;

namespace ZalvaTro.WebServicesShared
{
	/// <summary>
	/// Filters players by deployment and, optionally, by platform.
	/// </summary>
	public class PlayerSearchCriteriaItem
	{
		public string DeploymentId { get; set; } // string, but a uniqueidentifier in the database

		public List<int> PlayerPlatforms { get; set; } // null means does not matter
	}
}
