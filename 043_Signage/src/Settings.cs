/*
 * Holds one process-wide IPlayerDownloadService in a static property. The property stays null
 * until one of the two Register overloads runs, and a later call replaces the earlier service.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using ZALVATRO.PlayerCache;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Layers;
using ZALVATRO.UtilWebApiClient;

namespace Signage {
	public static class Settings {
		public static IPlayerDownloadService DownloadService { get; private set; }

		internal static void RegisterDownloadService(IPlayerDownloadService service) {
			if(service == null) { throw new ArgumentNullException("service"); }
			DownloadService = service;
		}

		/// <summary>
		/// Passes the arguments unchanged to a new ZALVATRO.PlayerCache.DownloadService and stores
		/// it.
		/// </summary>
		public static void RegisterDownloadService(
			int maxDocumentCount,
			string workingDirectory,
			IFilePermissionsHandler permissionsHandler,
			ILayerFactory layerFactory,
			IDbConnectionFactory dbConnectionFactory,
			IHttpClientFactory clientFactory
		) {
			DownloadService = new ZALVATRO.PlayerCache.DownloadService(
				maxDocumentCount,
				workingDirectory,
				permissionsHandler,
				layerFactory,
				dbConnectionFactory,
				clientFactory
			);
		}
	}
}
