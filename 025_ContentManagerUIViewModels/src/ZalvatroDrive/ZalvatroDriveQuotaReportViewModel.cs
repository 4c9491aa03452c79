using System;
using System.Threading.Tasks;
using ContentManager.UI.Shared.Settings;
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.Upload;
using ZalvaTro.DriveClient;
using GalaSoft.MvvmLight;
using static Logging;

namespace ContentManager.UI.ViewModels.ZalvatroDrive
{
    /// <summary>
    /// Represents a view model whose contents are rendered by the <see cref="ZalvatroDriveQuotaReport"/> control
    /// <para>Use the <see cref="FetchQuotaReportAsync"/> method to update all properties of this class.</para>
    /// </summary>
    public class ZalvatroDriveQuotaReportViewModel : ViewModelBase
    {
        private readonly ISettingsResolver _settingsResolver;
        private readonly string _zalvatroDriveInstanceName;

        private decimal _usedRatio;
        /// <summary>
        /// Starts at one so the chart shows all space as remaining until a report has been fetched.
        /// </summary>
        private decimal _remainingRatio = decimal.One;

        private string _usedStorage;
        private string _totalStorage;
        private string _remainingStorage;

        private string _statusText;

        public ZalvatroDriveQuotaReportViewModel(ISettingsResolver settingsResolver, string zalvatroDriveInstanceName)
        {
            _settingsResolver = settingsResolver ?? throw new ArgumentNullException(nameof(settingsResolver));
            _zalvatroDriveInstanceName = zalvatroDriveInstanceName ?? throw new ArgumentNullException(nameof(zalvatroDriveInstanceName));
        }

        /// <summary>
        /// Invokes the ZalvaTro Drive client's <see cref="ZalvatroDriveClient.FetchQuotaReportAsync"/> method,
        /// and uses the result of that method to update all properties of this instance.
        /// </summary>
        public async Task FetchQuotaReportAsync()
        {
            try
            {
                StatusText = "Fetching quota report...";

                var connectionProperties = new SftpConnectionProperties
                {
                    Hostname = _settingsResolver.ZalvatroDriveServerUrl,
                    Username = _settingsResolver.ZalvatroDriveUserName,
                    Password = _settingsResolver.ZalvatroDrivePassword
                };

                ZalvatroDriveHelper helper = new ZalvatroDriveHelper(connectionProperties, _zalvatroDriveInstanceName);
                QuotaReport report = await helper.FetchQuotaReportAsync();

                // Decimal (SI) gigabytes, not binary: 2,500,000,000 bytes displays as "2.50".
                decimal bytesPerGigabyte = 1000 * 1000 * 1000;

                // Negative byte counts from the server are clamped to zero before they reach the
                // display or the ratios.
                decimal totalStorageGigabytes = Math.Max((decimal) report.MaxBytes / bytesPerGigabyte, 0);
                decimal usedStorageGigabytes = Math.Max((decimal)report.BytesUsed / bytesPerGigabyte, 0);
                // Clamped so usage above the quota shows zero remaining rather than a negative
                // amount.
                decimal remainingStorageGigabytes = Math.Max(totalStorageGigabytes - usedStorageGigabytes, 0);

                TotalStorage = totalStorageGigabytes.ToString("F2");
                UsedStorage = usedStorageGigabytes.ToString("F2");
                // A total of zero makes this division throw DivideByZeroException; the catch below
                // then leaves the previous values in place and only sets the error status. Usage
                // above the quota is capped at 1, so 12 GB used of 10 GB gives a ratio of 1.
                UsedRatio = Math.Min(1.0m, usedStorageGigabytes/totalStorageGigabytes);
                RemainingStorage = remainingStorageGigabytes.ToString("F2");
                // Example: 10 GB total and 2.5 GB used give 0.25 used and 0.75 remaining.
                RemainingRatio = Math.Min(1.0m, remainingStorageGigabytes/totalStorageGigabytes);

                // Null clears the status line so the chart is shown without a message.
                StatusText = null;
            }
            catch (Exception ex)
            {
                // Any failure, including one from reading settings or connecting, ends up here;
                // the properties keep their last values.
                Logger.Error("Unexpected error fetching quota report.", ex);
                StatusText =
                    $"Unexpected error fetching quota report - see log file for details.";
            }
        }

        /// <summary>
        /// The ratio (a value between 0 and 1) to render the filled in area for used storage in the quota report graphics.
        /// </summary>
        public decimal UsedRatio
        {
            get => _usedRatio;
            set
            {
                Set(() => UsedRatio, ref _usedRatio, value);
                // RemainingStartAngle is derived from UsedRatio, so listeners must be told it
                // changed as well.
                RaisePropertyChanged(() => RemainingStartAngle);
            }
        }

        public string UsedStorage
        {
            get => _usedStorage;
            set => Set(() => UsedStorage, ref _usedStorage, value);
        }

        public string TotalStorage
        {
            get => _totalStorage;
            set => Set(() => TotalStorage, ref _totalStorage, value);
        }

        /// <summary>
        /// The start angle in degrees at which to render the area representing remaining storage in the quota report graphics.
        /// <para>Expressed clockwise with 0 degrees representing the horizontal line going to the right.</para>
        /// </summary>
        public decimal RemainingStartAngle => UsedRatio * 360;

        /// <summary>
        /// The ratio (a value between 0 and 1) to render the bar representing remaining storage in the quota report graphics.
        /// </summary>
        public decimal RemainingRatio
        {
            get => _remainingRatio;
            set => Set(() => RemainingRatio, ref _remainingRatio, value);
        }

        public string RemainingStorage
        {
            get => _remainingStorage;
            set => Set(() => RemainingStorage, ref _remainingStorage, value);
        }

        public string StatusText
        {
            get => _statusText;
            set => Set(() => StatusText, ref _statusText, value);
        }
    }
}
