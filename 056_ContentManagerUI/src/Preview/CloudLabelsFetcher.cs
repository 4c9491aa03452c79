/*
 * Fetches a device's labels from the cloud through a labels client built from the given access
 * settings, and lets a caller cancel the tracked request. Each call creates its own cancellation
 * source and stores it in TokenSource, which Cancel and OperationInProgress read. The finally
 * block clears and disposes that source once the call ends.
 */
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Cloud.Devices;
using ZALVATRO.CloudClient;
using static Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ContentManager.UI.Preview
{
    /// <summary>
    /// A class that talks to cloud server to retrieve labels.
    /// </summary>
    /// <seealso cref="ContentManager.UI.Preview.CloudDeviceData"/>
    public class CloudLabelsFetcher
    {
        public async Task<IDictionary<string, string>> GetLabelsForDevice(CloudAccessSettings cloudSettings, string deviceId)
        {
            if (cloudSettings == null)
            {
                throw new ArgumentNullException("cloudSettings");
            }

            Logger.Debug("GetLabelsForDevice starting");
            // Starts empty so that any failure other than cancellation still returns a non-null,
            // empty dictionary.
            IDictionary<string, string> deviceLabels = new Dictionary<string, string>();
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            TokenSource = tokenSource;
            try
            {
                deviceLabels = await CloudClientFactory.CreateLabelsClient(
                                      cloudSettings.BaseUrl, cloudSettings.TokenContainer, cloudSettings.CompanyId)
                                      .GetLabelsForDevice(deviceId, TokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                Logger.Debug("GetLabelsForDevice OperationCanceledException");
                // Cancellation is rethrown rather than swallowed, so callers can tell a cancelled
                // fetch from one that found no labels.
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are only logged, and the method then returns the empty dictionary.
                Logger.Error("Error retrieving cloud labels.", ex);
            }
            finally
            {
                Logger.Debug("GetLabelsForDevice completed");
                // Clears the property only if it still holds this call's source, since an
                // overlapping later call may have replaced it and must stay cancellable.
                if (TokenSource == tokenSource)
                {
                    TokenSource = null;
                }
                tokenSource.Dispose();
            }
            return deviceLabels;
        }

        public void Cancel()
        {
            if (TokenSource != null)
            {
                TokenSource.Cancel();
            }
        }

        public bool OperationInProgress
        {
            get
            {
                return TokenSource != null;
            }
        }

        private CancellationTokenSource TokenSource
        {
            get;
            set;
        }
    }
}
