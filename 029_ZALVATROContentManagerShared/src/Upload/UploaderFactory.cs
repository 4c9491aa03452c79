using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using System;

namespace ZALVATRO.ContentManagerShared.Upload
{
	/// <summary>
	/// Factory that creates the uploader matching the protocol of the remote location
	/// </summary>
	public static class UploaderFactory
	{
		/// <summary>
		/// Static factory method for creating uploader, creates a cloud uploader or a LayerFileUploader
		/// </summary>
		/// <param name="uploadProperties">SftpConnectionProperties of the remote location being uploaded to.</param>
		/// <param name="id">Unique identifier to use to associated uploader with corresponding ui control</param>
		/// <param name="file">The local file being uploaded remotely.</param>
		/// <param name="name">Name of remote asset.</param>
		/// <param name="description">Asset Description</param>
		/// <param name="companyId">CompanyId for Cloud upload.</param>
		/// <param name="downloadContext">Download Context (LayerFactory and Connection Properties)</param>
		public static FileUploader CreateUploader(
			SftpConnectionProperties uploadProperties, string id, IUploadFile file, string name, string description, Guid companyId, IDownloadContext downloadContext)
		{
			FileUploader uploader;
			// Cloud uploads go to ZalvatroCloudUploader. Every other protocol goes to
			// LayerFileUploader, whose constructor accepts only Ftp, FileSystem and Http and
			// throws NotSupportedException otherwise.
			if (uploadProperties.Protocol == Protocol.ZalvatroCloud)
			{
				uploader = new ZalvatroCloudUploader(id, file,
					uploadProperties, downloadContext, companyId, name, description);
			}
			else
			{
				// downloadContext is dereferenced here, so it must not be null for non-cloud
				// uploads.
				uploader = new LayerFileUploader(id, uploadProperties, file, downloadContext.LayerFactory);
			}
			return uploader;
		}
	}
}
