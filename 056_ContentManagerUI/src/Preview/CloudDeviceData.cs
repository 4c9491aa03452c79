using ContentManager.UI.ViewModels.Cloud.Devices;
using System;
using System.Collections.Generic;

namespace ContentManager.UI.Preview
{
    /// <summary>
    /// Wraps a device view model, adding a <see cref="Dictionary{T, T}"/> of labels and
    /// status.
    /// </summary>
    public class CloudDeviceData
    {
        public CloudDeviceData(DeviceViewModel deviceViewModel)
        {
            if (deviceViewModel == null)
            {
                throw new ArgumentNullException("deviceViewModel");
            }

            DeviceId = deviceViewModel.DeviceId;
            DeviceName = deviceViewModel.Name;
            LabelsHaveValues = false;
            Labels = new Dictionary<string, string>();
        }

        public string DeviceId
        {
            get;
        }
        public string DeviceName
        {
            get;
        }

        /// <remarks>
        /// Always non-null, but might be empty.
        /// </remarks>
        public IDictionary<string, string> Labels
        {
            get;
        }

        public void ClearLabels()
        {
            Labels.Clear();
            LabelsHaveValues = false;
        }

        /// <summary>
        /// Replaces the contents in place so code holding a reference to Labels sees the new
        /// values; a null argument leaves the labels empty but still counts as having values.
        /// </summary>
        public void UpdateLabels(IDictionary<string, string> updatedLabels)
        {
            // keep the same dictionary, just add labels
            Labels.Clear();
            if (updatedLabels != null)
            {
                foreach (var entry in updatedLabels)
                {
                    Labels[entry.Key] = entry.Value;
                }
            }
            // Set even when the update was empty, which distinguishes "cloud returned no labels"
            // from "never fetched".
            LabelsHaveValues = true;
        }

        /// <summary>
        /// True if the cloud provided some labels, meaning we know for sure that the
        /// <see cref="Labels"/> dictionary is up to date.
        /// </summary>
        public bool LabelsHaveValues
        {
            get;
            private set;
        }
    }
}
