/*
 * Plain record of one app's details within a deployment; Id holds a Guid string that
 * DeploymentData parses when searching its app-info lists.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class DeploymentDataAppInfo
    {
        public DeploymentDataAppInfo()
        { }
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? DisplayName { get; set; }
        public string? FirstTemplateId { get; set; }
        public bool IsBarCodeRegularExpression { get; set; }
        public string[]? BarCodes { get; set; }
    }
}
