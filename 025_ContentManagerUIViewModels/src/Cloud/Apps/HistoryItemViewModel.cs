using System.Globalization;
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
    /// <summary>
    /// Provides the view model for item in the publish history.
    /// </summary>
    public class HistoryItemViewModel : MvvmViewModelBase
    {
        private string _location;

        /// <summary>
        /// Initializes a new instance of <see cref="HistoryItemViewModel"/>.
        /// </summary>
        /// <param name="auditEvent">
        /// The publish event.
        /// </param>
        public HistoryItemViewModel(CloudAppPublishAuditEvent auditEvent)
        {
            if (auditEvent == null)
                throw new ArgumentNullException(nameof(auditEvent));

            // An unparsable version leaves Version null and shows "N/A".
            if (Version.TryParse(auditEvent.Version, out Version version))
            {
                Version = version;
                // Only major and minor are shown, e.g. "2.4.1" appears as "2.4".
                VersionValue = Version.ToString(2);
            }
            else
            {
                VersionValue = "N/A";
            }

            // A Guid location is a cloud folder ID that is resolved later; any other location,
            // such as a file path, is shown as is.
            if (Guid.TryParse(auditEvent.Location, out Guid guid))
            {
                Location = "[Retrieving Cloud folder...]";
                CloudFolderId = auditEvent.Location;
            }
            else
            {
                Location = auditEvent.Location;
            }

            VersionType = auditEvent.VersionType.ToString();
            PublishedDateUtc = auditEvent.WhenUtc;
            // Formatted once at construction with the current culture and local time zone.
            PublishedDate = PublishedDateUtc.ToLocalTime().ToString(CultureInfo.CurrentCulture);
            Comments = auditEvent.Comments;
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string VersionValue { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Gets the type of the version.
        /// </summary>
        public string VersionType { get; }

        /// <summary>
        /// Gets the UTC date and time when the app was published.
        /// </summary>
        public DateTime PublishedDateUtc { get; }

        /// <summary>
        /// Gets the date and time when the app was published.
        /// </summary>
        public string PublishedDate { get; }

        /// <summary>
        /// Gets or sets the location where the app was published to.
        /// </summary>
        public string Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }

        /// <summary>
        /// Gets the Cloud folder ID where the app was published to.
        /// </summary>
        /// <remarks>
        /// If available and not null, the view will call the Cloud Folder API to
        /// retrieve the folder name where this app was published to.
        /// </remarks>
        public string CloudFolderId { get; }

        /// <summary>
        /// Gets comments added for this version.
        /// </summary>
        public string Comments { get; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return VersionValue;
        }
    }
}
