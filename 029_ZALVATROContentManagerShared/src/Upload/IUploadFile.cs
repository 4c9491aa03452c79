using ContentManager.DataModel;
using System.IO;

namespace ZALVATRO.ContentManagerShared.Upload
{
    /// <summary>
    /// Holds information about an uploaded file.
    /// </summary>
    public interface IUploadFile
    {
        /// <summary>
        /// Gets the name of the uploaded file.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the size of the file.
        /// </summary>
        long ContentLength { get; }

        /// <summary>
        /// Gets the input stream.
        /// </summary>
        Stream InputStream { get; }

        /// <summary>
        /// Gets the destination download <see cref="DynamicUrl"/>.
        /// </summary>
        DynamicUrl DownloadUrl { get; }
    }
}
