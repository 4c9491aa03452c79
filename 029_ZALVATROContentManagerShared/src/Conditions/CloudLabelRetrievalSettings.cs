/*
 * Groups the four values needed to retrieve cloud labels so they can be passed as one argument.
 * The constructor stores each value exactly as given, with no null or format checks, and the
 * get-only properties keep them fixed afterwards.
 */
using ZalvaTro.Base;
using System;

namespace ZALVATRO.ContentManagerShared.Conditions
{
    public class CloudLabelRetrievalSettings
    {
        #region Constructors

        public CloudLabelRetrievalSettings(ICloudLabelCache labelCache, IAccessTokenContainer tokenContainer,  string baseUrl, Guid companyId)
        {
            LabelCache = labelCache;
            TokenContainer = tokenContainer;
            BaseUrl = baseUrl;
            CompanyId = companyId;
        }

        #endregion Constructors

        #region Public properties

        public ICloudLabelCache LabelCache { get; }
        public IAccessTokenContainer TokenContainer { get; }
        public string BaseUrl { get; }
        public Guid CompanyId { get; }

        #endregion Public properties
    }
}
