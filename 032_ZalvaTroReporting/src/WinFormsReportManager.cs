/*
 * Connects the shared report manager to the Microsoft WinForms report viewer library. Both
 * constructors end in the base constructor, which receives the connection settings, lookup and
 * live-data services, HTTP client factory, an optional viewer control, local processing mode and
 * the WinForms types for parameters, viewer, data sources, parameter info and valid values.
 */
using ContentManager.DataModel;

using ZalvaTro.Download.LiveData;

using ZALVATRO.UtilWebApiClient;

using Microsoft.Reporting.WinForms;

using ZalvaTro.WebServicesClient;

namespace ZalvaTro.Reporting
{
    using WinFormsReportParameters = Microsoft.Reporting.WinForms.ReportParameterCollection;
    using WinFormsReportParameter = Microsoft.Reporting.WinForms.ReportParameter;
    using WinFormsReportViewer = Microsoft.Reporting.WinForms.ReportViewer;
    using WinFormsReportDataSource = Microsoft.Reporting.WinForms.ReportDataSource;
    using WinFormsServerReportParameterInfoCollection = Microsoft.Reporting.WinForms.ReportParameterInfoCollection;
    using WinFormsServerReportParameterInfo = Microsoft.Reporting.WinForms.ReportParameterInfo;
    using WinFormsValidValue = Microsoft.Reporting.WinForms.ValidValue;
    using WinFormsProcessingMode = Microsoft.Reporting.WinForms.ProcessingMode;

    public class WinFormsReportManager : ReportManagerBase
    {
        /// <summary>
        /// Builds a manager without a viewer control by chaining to the full constructor with null
        /// as the viewer.
        /// </summary>
        public WinFormsReportManager(
            SftpConnectionProperties zalvatroServicesConnection,
            IDataLookupHelper dataProvider,
            ILiveDataService liveDataService,
            IHttpClientFactory clientFactory)
            : this(
                  zalvatroServicesConnection, 
                  dataProvider, 
                  liveDataService,
                  clientFactory, 
                  null)
        {
        }

        /// <summary>
        /// Processing mode is fixed to Local here, so callers cannot pick another mode through this
        /// class. The viewer argument is null when this constructor is reached from the shorter
        /// one.
        /// </summary>
        public WinFormsReportManager(
            SftpConnectionProperties zalvatroServicesConnection, 
            IDataLookupHelper dataProvider, 
            ILiveDataService liveDataService,
            IHttpClientFactory clientFactory, 
            WinFormsReportViewer reportViewerControl)
            : base(zalvatroServicesConnection, 
                  dataProvider,
                  liveDataService,
                  clientFactory,
                  reportViewerControl,
                  WinFormsProcessingMode.Local,
                  typeof(WinFormsReportParameters),
                  typeof(WinFormsReportParameter),
                  typeof(WinFormsReportViewer),
                  typeof(WinFormsReportDataSource),
                  typeof(WinFormsServerReportParameterInfoCollection),
                  typeof(WinFormsServerReportParameterInfo),
                  typeof(WinFormsValidValue))
        {
            
        }
    }
}
