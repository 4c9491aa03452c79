/*
 * Supplies the shared report manager base with Microsoft.Reporting.WinForms viewer types, local
 * processing mode and a new HTTP client factory.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using Microsoft.Reporting.WinForms;

namespace ZalvaTro.Reporting
{
	public class WebFormsReportManager : ReportManagerBase
	{
		/// <summary>
		/// Chains to the full constructor with a null viewer control.
		/// </summary>
		public WebFormsReportManager(SftpConnectionProperties zalvatroServicesConnection, IDataLookupHelper dataProvider, ILiveDataService liveDataService) : this(zalvatroServicesConnection, dataProvider, liveDataService, null)
		{ }

		/// <summary>
		/// The type arguments must stay in the order the base constructor's parameters expect.
		/// </summary>
		public WebFormsReportManager(SftpConnectionProperties zalvatroServicesConnection, IDataLookupHelper dataProvider, ILiveDataService liveDataService, ReportViewer reportViewerControl) : base(zalvatroServicesConnection, dataProvider, liveDataService, new ZALVATRO.UtilWebApiClient.HttpClientFactory(), reportViewerControl, ProcessingMode.Local, typeof(ReportParameterCollection), typeof(ReportParameter), typeof(ReportViewer), typeof(ReportDataSource), typeof(ReportParameterInfoCollection), typeof(ReportParameterInfo), typeof(ValidValue))
		{ }
	}
}
