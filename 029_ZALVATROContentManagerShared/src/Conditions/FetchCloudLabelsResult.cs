/*
 * Holds the outcome of a cloud label fetch: labels keyed by name, plus an optional exception. The
 * constructor copies the labels into a case-insensitive dictionary and turns a null map into an
 * empty one.
 */
using System;
using System.Collections.Generic;

namespace ZALVATRO.ContentManagerShared.Conditions
{
    public class FetchCloudLabelsResult
    {
        #region Constructors

        public FetchCloudLabelsResult(IDictionary<string, IEnumerable<string>> cloudLabels, Exception ex)
        {
            IDictionary<string, IEnumerable<string>> labels = cloudLabels ?? new Dictionary<string, IEnumerable<string>>();
            // Copying throws ArgumentException when source keys differ only by case.
            CloudLabels = new Dictionary<string, IEnumerable<string>>(labels, StringComparer.OrdinalIgnoreCase);
            Error = ex;
        }

        #endregion Constructors

        #region Public properties
        public Exception Error { get; }
        public IDictionary<string, IEnumerable<string>> CloudLabels { get; }

        #endregion Public properties
    }
}
