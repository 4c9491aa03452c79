/*
 * Wraps the report endpoints under reports. It lists report names and variables, fetches a report
 * definition as XML, posts parameter values to get report data back as a DataSet, and reads the
 * service version. Every await uses ConfigureAwait(false), so continuations do not resume on the
 * caller's synchronization context.
 */
using ZalvaTro.Base;
using ZalvaTro.WebServicesShared;
using ZALVATRO.UtilWebApiClient;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace ZalvaTro.WebServicesClient;

public class ReportingWebApiClient : ZalvatroServicesWebApiClientBase
{
    public ReportingWebApiClient(string zalvatroServicesUrl, int port, IAccessTokenContainer accessTokenContainer, IHttpClientFactory clientFactory)
        : base(zalvatroServicesUrl, port, accessTokenContainer, clientFactory)
    {
    }

    public ReportingWebApiClient(string zalvatroServicesUrl, int port, string username, string password, IHttpClientFactory clientFactory)
        : base(zalvatroServicesUrl, port, username, password, clientFactory)
    {
    }

    public async Task<List<string>> GetReportNamesAsync()
    {
        return await GetObjectJsonAsync<List<string>>("reports").ConfigureAwait(false);
    }

    public async Task<XmlElement> GetReportXmlAsync(string reportName, CancellationToken cancelToken)
    {
        // The report name travels escaped in the query string, so Sales Q1 becomes
        // name=Sales%20Q1.
        var queryString = $"name={System.Uri.EscapeDataString(reportName)}";

        return await GetObjectXmlAsync<XmlElement>("reports", queryString, cancelToken).ConfigureAwait(false);
    }

    public async Task<List<string>> GetAvailableReportingVariablesAsync(CancellationToken cancelToken)
    {
        return await GetObjectJsonAsync<List<string>>("reports/variables", string.Empty, cancelToken).ConfigureAwait(false);
    }

    public async Task<DataSet> GetReportDataAsync(string reportName, Dictionary<string, string> queryParameters, CancellationToken cancelToken)
    {
        var path        = $"reports/data";
        var queryString = $"name={System.Uri.EscapeDataString(reportName)}";

        // The name goes in the query string, while the parameter dictionary is sent as the request
        // body; the cancel token is passed through to the helper.
        return await PostObjectXmlAsync<Dictionary<string, string>, DataSet>(path, queryString, queryParameters, cancelToken).ConfigureAwait(false);
    }

    public async Task<string> GetVersionAsync()
    {
        return await GetObjectJsonAsync<string>("reports/version").ConfigureAwait(false);
    }
}
