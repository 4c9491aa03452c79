/*
 * Contract for a disposable report manager: it exposes the loaded reports, lists reporting
 * variables asynchronously with cancellation, reads a parameter's values, and sets a report
 * parameter from one value or an array.
 */
using ZalvaTro.Reporting.HybridReport;
using System;
using System.Collections.ObjectModel;

namespace ZalvaTro.Reporting.HybridReport
{
    public interface IReportManager : IDisposable
    {
        ReportInfoCollection ReportInfoCollection { get; }

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetAvailableReportingVariablesAsync(System.Threading.CancellationToken cancelToken);
        System.Collections.ObjectModel.ReadOnlyCollection<string> GetReportParameterInfoValue(string reportName, string parameterName);
        void UpdateReportParameter(string reportName, string parameterName, string value);
        void UpdateReportParameter(string reportName, string parameterName, string[] values);
    }
}
