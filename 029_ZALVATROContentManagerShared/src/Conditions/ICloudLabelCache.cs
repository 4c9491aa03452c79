using System;
using System.Collections.Generic;

namespace ZALVATRO.ContentManagerShared.Conditions
{
    /// <summary>
    /// Interface that defines a cache of cloud labels.
    /// </summary>
    public interface ICloudLabelCache
    {
        /// <summary>
        /// Gets the currently cached cloud labels.
        /// </summary>
        /// <returns>
        /// A dictionary of labels with label name as key and sorted list of
        /// values as value.
        /// - Key: The label (e.g. "Restaurant.Type").
        /// - Value: The list of allowed values for a label.
        /// </returns>
        IDictionary<string, IEnumerable<string>> GetCloudLabels();

        /// <summary>
        /// Update the cache with these new cloud labels.
        /// </summary>
        /// <param name="cloudLabels">
        /// The labels.
        /// </param>
        void UpdateCloudLabels(IDictionary<string, IEnumerable<string>> cloudLabels);
    }
}
