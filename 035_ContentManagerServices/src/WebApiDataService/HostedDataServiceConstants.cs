/*
 * Re-exports the shared data service version string for the hosted data service.
 */
using System;

namespace ContentManager.Services.WebApiDataService
{
	public static class HostedDataServiceConstants
	{
		/// <summary>
		/// Copied once, when this class is initialized, from DataServiceConstants.
		/// </summary>
		public static readonly String ServiceVersion = DataServiceConstants.ServiceVersion;
	}
}
