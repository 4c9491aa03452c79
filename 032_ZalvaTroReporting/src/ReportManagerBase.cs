using ContentManager.DataModel;
using ZalvaTro.Reporting.HybridReport;
using ZalvaTro.Reporting.HybridReport.Enums;
using ZalvaTro.WebServicesClient;
using ZALVATRO.UtilWebApiClient;
using static Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace ZalvaTro.Reporting
{
    /// <summary>
    /// For reports that use both the FW, the .NET Report Manager, filter 
    /// controls, datamanager and the ZalvaTro Services report engine
    /// </summary>
    public abstract class ReportManagerBase : IReportManager, IDisposable
    {
        #region Fields

        /// <summary>
        /// Report viewer control instance
        /// </summary>
        protected dynamic _reportViewerControl;

        /// <summary>
        /// Processing mode
        /// </summary>
        protected dynamic _reportProcessingMode;

        /// <summary>
        /// Disposes object upon cleanup if this manager own it.
        /// </summary>
        protected bool _shouldDisposeReportViewerControl;

        /// <summary>
        /// ZalvaTroServices client
        /// </summary>
        protected ReportingWebApiClient _reportingClient;

        /// <summary>
        /// Content manager data context
        /// </summary>
        protected ContentManagerDataContext _contentManagerDataContext;

        /// <summary>
        /// Booked inventory data context
        /// </summary>
        protected BookedInventoryReportDataContext _bookedInventoryReportDataContext;

        /// <summary>
        /// ReportParameterCollection Type.
        /// </summary>
        private Type _reportParameterCollectionType;

        /// <summary>
        /// ReportParameter Type.
        /// </summary>
        private Type _reportParameterType;

        /// <summary>
        /// ReportParameterInfoCollection Type.
        /// </summary>
        private Type _reportParameterInfoCollectionType;

        /// <summary>
        /// ReportParameterInfo Type.
        /// </summary>
        private Type _reportParameterInfoType;

        /// <summary>
        /// Report Viewer Control Type.
        /// </summary>
        private Type _reportViewerControlType;

        /// <summary>
        /// ReportDataSource Type.
        /// </summary>
        private Type _reportDataSourceType;

        /// <summary>
        /// ValidValueType.
        /// </summary>
        private Type _reportValidValueType;

        /// <summary>
        /// Factory for the web api client
        /// </summary>
        private IHttpClientFactory _clientFactory;

        /// <summary>
        /// Name of the currently active report
        /// </summary>
        protected string _activeReportName;

        /// <summary>
        /// For exception message
        /// </summary>
        internal Version MinimumZalvaTroServicesVersion = new Version(4, 6, 0, 1063);

        /// <summary>
        /// Lock object for reports
        /// </summary>
        protected object _reportsLock = new object();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Report Info Collection
        /// </summary>
        public ReportInfoCollection ReportInfoCollection { get; set; }

        /// <summary>
        /// Gets the name of the active report
        /// </summary>
        public string ActiveReportName
        {
            get
            {
                return _activeReportName;
            }
        }

        #endregion Properties

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="zalvatroServicesConnection"></param>
        /// <param name="dataProvider"></param>
        /// <param name="liveDataService"></param>
        /// <param name="clientFactory"></param>
        /// <param name="reportViewerControl"></param>
        /// <param name="reportProcessingMode"></param>
        /// <param name="reportParameterCollectionType"></param>
        /// <param name="reportParameterType"></param>
        /// <param name="reportViewerControlType"></param>
        /// <param name="reportDataSourceType"></param>
        /// <param name="reportParameterInfoCollectionType"></param>
        /// <param name="reportParameterInfoType"></param>
        /// <param name="reportValidValueType"></param>
        public ReportManagerBase(SftpConnectionProperties zalvatroServicesConnection, IDataLookupHelper dataProvider, ZalvaTro.Download.LiveData.ILiveDataService liveDataService, IHttpClientFactory clientFactory, dynamic reportViewerControl, dynamic reportProcessingMode, Type reportParameterCollectionType, Type reportParameterType, Type reportViewerControlType, Type reportDataSourceType, Type reportParameterInfoCollectionType, Type reportParameterInfoType, Type reportValidValueType)
        {
            _clientFactory = clientFactory;

            // Every reflected viewer type and the processing mode must be supplied, because the
            // viewer library is reached only through these types and dynamic calls. The viewer
            // instance itself may be null.
            if (reportParameterCollectionType == null || reportParameterType == null || reportViewerControlType == null || reportProcessingMode == null || reportDataSourceType == null || reportParameterInfoCollectionType == null || reportParameterInfoType == null || reportValidValueType == null)
            {
                throw new ApplicationException("Report manager requires dynamic type specification in constructor");
            }

            // Validate zalvatroServicesConnection
            if (zalvatroServicesConnection == null || string.IsNullOrEmpty(zalvatroServicesConnection.Hostname))
            {
                throw new ApplicationException("Reporting requires a ZalvaTroServices connection.");
            }
            // Only the ZalvaTroServices protocol is accepted for the reporting service connection.
            if (zalvatroServicesConnection.Protocol != ContentManager.DataModel.Protocol.ZalvaTroServices)
            {
                throw new ApplicationException("Invalid ZalvaTro reporting service protocol.");
            }

            _reportProcessingMode = reportProcessingMode;
            _reportParameterCollectionType = reportParameterCollectionType;
            _reportParameterType = reportParameterType;
            _reportParameterInfoCollectionType = reportParameterInfoCollectionType;
            _reportParameterInfoType = reportParameterInfoType;
            _reportViewerControlType = reportViewerControlType;
            _reportDataSourceType = reportDataSourceType;
            _reportValidValueType = reportValidValueType;

            // Create "local" data context
            _contentManagerDataContext = new ContentManagerDataContext(dataProvider, liveDataService);
            _bookedInventoryReportDataContext = new BookedInventoryReportDataContext(dataProvider, liveDataService);

            // Ownership of the viewer follows who created it. A viewer created here is disposed
            // with this manager, while a caller-supplied viewer is left for the caller to dispose.
            if (reportViewerControl == null)
            {
                // create if report viewer control is null, 
                // this implies that ReportManager is responsible for 
                // disposal of _reportViewerControl.
                _reportViewerControl = Activator.CreateInstance(_reportViewerControlType);
                _shouldDisposeReportViewerControl = true;
            }
            else
            {
                _reportViewerControl = reportViewerControl;
                _shouldDisposeReportViewerControl = false;
            }
        }

        /// <summary>
        /// Creates the API client with all required headers.
        /// </summary>
        /// <param name="zalvatroServicesConnection"></param>
        /// <returns></returns>
        public async Task InitializeAsync(SftpConnectionProperties zalvatroServicesConnection)
        {
            Uri uri;
            // The hostname must be a full absolute URI including the scheme, because the port
            // passed to the client is taken from it.
            if (!Uri.TryCreate(zalvatroServicesConnection.Hostname, UriKind.Absolute, out uri))
            {
                throw new ApplicationException($"The ZalvaTro Services connection hostname or protocol is invalid: {zalvatroServicesConnection.Hostname}");
            }
            _reportingClient = new ReportingWebApiClient(
           zalvatroServicesConnection.Hostname,
           uri.Port,
           zalvatroServicesConnection.Username,
           zalvatroServicesConnection.Password,
           _clientFactory
       );
            // Test if we can connect to the service.
            string data;
            try
            {
                // The version call doubles as a connectivity check. Any failure here is logged and
                // rethrown as an ApplicationException that wraps the original.
                data = await _reportingClient.GetVersionAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var message = $"Check Reporting Service Version: Could not connect to the service at: {uri}";
                // Log and throw exception
                Logger.Error(message, ex);
                throw new ApplicationException(message, ex);
            }



            // Check for valid version
            Version parsedVersion;
            // An unparseable version fails the same way as a version that is too old. In that case
            // parsedVersion is null and shows as empty in the message.
            if (!Version.TryParse(data, out parsedVersion) || parsedVersion < MinimumZalvaTroServicesVersion)
            {
                var message = $"Report manager requires ZalvaTro Services version {MinimumZalvaTroServicesVersion} or higher. The server at {uri} reports version {parsedVersion}";
                // Log and throw exception
                Logger.Error(message);
                throw new ApplicationException(message);
            }

            // Create report info collection from 
            ReportInfoCollection = new ReportInfoCollection();
            // The report list is rebuilt on each initialization. Only names are known at this
            // point, and definitions are fetched later on demand.
            foreach (string reportName in await _reportingClient.GetReportNamesAsync().ConfigureAwait(false))
            {
                ReportInfoCollection.Add(new ReportInfo(reportName));
            }
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SuppressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose this instance
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Release report viewer control if ReportManager is owning it
                    if (_shouldDisposeReportViewerControl && _reportViewerControl != null)
                    {
                        // The viewer is disposed through a dynamic call, so its type must expose a
                        // public Dispose method.
                        _reportViewerControl.Dispose();
                    }
                }

                // Note disposing has been done.
                disposed = true;
            }
        }
        /// <summary>
        /// This flag makes repeated Dispose calls do nothing after the first one.
        /// </summary>
        private bool disposed = false;

        #endregion Construction

        #region Methods

        /// <summary>
        /// Ensure report has been loaded
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public async Task EnsureLoadedReportDefinitionAsync(string reportName, CancellationToken cancelToken)
        {
            // The report name must be one returned by the service during initialization, otherwise
            // the lookup yields null and this method throws.
            ReportInfo reportInfo = ReportInfoCollection[reportName];

            if (reportInfo == null)
            {
                throw new ApplicationException("Report Not Found");
            }

            // Dont try again if it's loaded
            if (reportInfo.Loaded == true)
            {
                return;
            }

            // Use reflection to instantiate the ReportParameterCollection
            reportInfo.ReportParameterCollection = Activator.CreateInstance(_reportParameterCollectionType);

            XmlElement xmlElement = await _reportingClient.GetReportXmlAsync(reportName, cancelToken).ConfigureAwait(false);
            // The definition is kept as raw XML text so it can be handed to the viewer through a
            // StringReader.
            reportInfo.XmlSource = xmlElement.OuterXml;
        }

        /// <summary>
        /// Get report data
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public async Task GetReportDataAsync(string reportName, CancellationToken cancelToken)
        {
            ReportInfo reportInfo = ReportInfoCollection[reportName];

            Dictionary<string, string> parameterizedQueries = new Dictionary<string, string>();
            foreach (ReportDataSetInfo reportDataSetInfo in reportInfo.ReportDataSetInfoCollection)
            {
                foreach (QueryParameterInfo queryParameterInfo in reportDataSetInfo.QueryParameterInfoCollection)
                {
                    string valueExpression = queryParameterInfo.ValueExpression;
                    string parameterName = null;
                    string queryParameterValue = null;
                    // Only expressions of the exact form "=Parameters!Name.Value" are resolved
                    // against report parameters. Other expressions starting with "=" are rejected
                    // below, and anything else is taken as a literal value.
                    if (valueExpression.StartsWith("=Parameters!") && valueExpression.EndsWith(".Value"))
                    {
                        // substring out any scope qualifiers
                        int charCount = valueExpression.Length - "=Parameters!".Length - ".Value".Length;
                        // The name sits between the 12-character prefix and the 6-character
                        // suffix. For "=Parameters!StartDate.Value" (27 chars), 27 - 12 - 6 = 9
                        // characters are taken, giving "StartDate".
                        parameterName = valueExpression.Substring("=Parameters!".Length, charCount);
                        HybridReportParameterInfo hybridReportParameterInfo = ReportInfoCollection[reportName].HybridReportParameterInfoCollection[parameterName];
                        // A referenced parameter must hold at least one value. Its prompt is used
                        // in the message so the user can tell which filter is empty.
                        if (hybridReportParameterInfo.Values.Count == 0)
                        {
                            throw new ApplicationException("The parameter " + hybridReportParameterInfo.Prompt + " does not contain a valid value.");
                        }

                        // Only the first value of a multi-value parameter reaches the query.
                        queryParameterValue = hybridReportParameterInfo.Values[0];

                    }
                    else if (valueExpression.StartsWith("="))
                    {
                        throw new ApplicationException("Cannot parse the query parameter expression: " + valueExpression);
                    }
                    else
                    {
                        queryParameterValue = valueExpression;
                    }
                    // Only add query names not already in the dictionary that have a value
                    if (parameterizedQueries.ContainsKey(queryParameterInfo.Name) == false && queryParameterValue != null)
                    {
                        // If the parameter type is a datetime convert to utc before adding
                        if (parameterName != null)
                        {
                            switch (ReportInfoCollection[reportName].HybridReportParameterInfoCollection[parameterName].DataType)
                            {
                                case ParameterDataType.DateTime:
                                    // The value is parsed with the current culture and treated as
                                    // local time, then sent as UTC in the sortable "s" form
                                    // (yyyy-MM-ddTHH:mm:ss), which carries no zone marker.
                                    DateTime dateTimeValue = DateTime.Parse(queryParameterValue);

                                    dateTimeValue = dateTimeValue.ToUniversalTime();
                                    queryParameterValue = dateTimeValue.ToString("s");
                                    break;
                                case ParameterDataType.Integer:
                                    // Ensure that number uses invariant culture info
                                    int intValue = int.Parse(queryParameterValue);
                                    // The value is parsed with the current culture but written
                                    // with the invariant culture, so the service always receives
                                    // plain digits without group separators.
                                    queryParameterValue = intValue.ToString(CultureInfo.InvariantCulture.NumberFormat);
                                    break;
                            }
                        }

                        parameterizedQueries.Add(queryParameterInfo.Name, queryParameterValue);
                    }
                }
            }

            // Both local contexts receive the same query values as the remote service.
            DataSet localContextData = _contentManagerDataContext.GetReportData(reportInfo, parameterizedQueries);
            DataSet bookedLocalContextData = _bookedInventoryReportDataContext.GetReportData(reportInfo, parameterizedQueries);

            DataSet remoteContextData = await _reportingClient.GetReportDataAsync(reportName, parameterizedQueries, cancelToken).ConfigureAwait(false);

            // Merge the results of the remote and local contexts. Local context values supersede remote.
            foreach (DataTable localDataTable in localContextData.Tables)
            {
                // Local tables replace remote tables of the same name. Each table is copied
                // because a DataTable can belong to only one DataSet, and adding the original
                // would fail while it still sits in the local set.
                if (remoteContextData.Tables.Contains(localDataTable.TableName))
                {
                    remoteContextData.Tables.Remove(localDataTable.TableName);
                }
                remoteContextData.Tables.Add(localDataTable.Copy());              
            }
            // The local set is disposed only after its tables are copied, so the merged result
            // doesn't depend on it.
            localContextData.Dispose();

            // The booked inventory context is merged second, so where it shares a table name with
            // the content manager context, its table wins over both the remote and the content
            // manager tables.
            foreach (DataTable localDataTable in bookedLocalContextData.Tables)
            {
                if (remoteContextData.Tables.Contains(localDataTable.TableName))
                {
                    remoteContextData.Tables.Remove(localDataTable.TableName);
                }
                remoteContextData.Tables.Add(localDataTable.Copy());
            }
            bookedLocalContextData.Dispose();

            // The merged remote set becomes the report's data, replacing whatever an earlier call
            // stored.
            reportInfo.ReportDataSet = remoteContextData;
        }

        /// <summary>
        /// Gets a list of available variables filters
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetAvailableVariablesFilters()
        {
            return new List<string>();
        }


        #region Store/Method for Settings in ReportInfoCollection objects

        /// <summary>
        /// Loads specified report for viewing within the report viewer control.
        /// </summary>
        /// <param name="reportName"></param>
        public async Task LoadActiveReportAsync(string reportName, CancellationToken cancelToken)
        {
            // Default the processing mode to local for initial render.
            _reportViewerControl.ProcessingMode = _reportProcessingMode;
            // External images, hyperlinks and detailed subreport messages are enabled on every
            // load, whatever the viewer's previous settings were.
            _reportViewerControl.LocalReport.EnableExternalImages = true;
            _reportViewerControl.LocalReport.EnableHyperlinks = true;
            _reportViewerControl.LocalReport.ShowDetailedSubreportMessages = true;

            await EnsureLoadedReportDefinitionAsync(reportName, cancelToken).ConfigureAwait(false);

            // Cancellation is checked after the download and before the viewer is changed, so a
            // cancelled load leaves the viewer's current definition in place.
            cancelToken.ThrowIfCancellationRequested();

            _reportViewerControl.LocalReport.LoadReportDefinition(new StringReader(ReportInfoCollection[reportName].XmlSource));

            // Grab references to the underlying parameter info collections from the
            // server as well as parameter collection from the report viewer control.
            ReportInfoCollection[reportName].UpdateReportParameterInfoCollection(
                _reportViewerControl.LocalReport.GetParameters());

            // The active name changes only after the definition and parameter info have been
            // applied, so a failed load keeps the previous active report.
            _activeReportName = reportName;
        }

        /// <summary>
        /// Get the available report params available in zalvatro contexts for the active report
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<string>> GetAvailableReportingVariablesAsync(CancellationToken cancelToken)
        {
            return await _reportingClient.GetAvailableReportingVariablesAsync(cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the parameters on the report view from the report info collection
        /// </summary>
        public void SetActiveReportParameters()
        {
            // If parameters exist, set
            var reportParameterCollection = ReportInfoCollection[_activeReportName].ReportParameterCollection;
            // SetParameters is skipped when no collection exists, but the parameter info is still
            // refreshed from the viewer.
            if (reportParameterCollection != null)
            {
                _reportViewerControl.LocalReport.SetParameters((dynamic)ReportInfoCollection[_activeReportName].ReportParameterCollection);
            }

            // Grab references to the underlying parameter info collections from the
            // server as well as parameter collection from the report viewer control.
            ReportInfoCollection[_activeReportName].UpdateReportParameterInfoCollection(
                _reportViewerControl.LocalReport.GetParameters());
        }

        /// <summary>
        /// Load active report data
        /// </summary>
        public void LoadActiveReportData()
        {
            // Data sources from the previously shown data are cleared so that tables are not added
            // twice.
            _reportViewerControl.LocalReport.DataSources.Clear();

            foreach (DataTable dataTable in ReportInfoCollection[_activeReportName].ReportDataSet.Tables)
            {
                // Each data source is named after its table, so table names must match the dataset
                // names used in the report definition.
                dynamic reportDataSource = Activator.CreateInstance(_reportDataSourceType, new object[] { dataTable.TableName, dataTable });
                _reportViewerControl.LocalReport.DataSources.Add(reportDataSource);
            }
        }

        /// <summary>
        /// Get report parameter info value
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public ReadOnlyCollection<string> GetReportParameterInfoValue(string reportName, string parameterName)
        {
            if (ReportInfoCollection[_activeReportName].HybridReportParameterInfoCollection != null)
            {
                HybridReportParameterInfo hybridReportParameterInfo = ReportInfoCollection[reportName].HybridReportParameterInfoCollection[parameterName];
                if (hybridReportParameterInfo != null)
                {
                    // The values are returned through a cast to ReadOnlyCollection<string>, so the
                    // call requires Values to actually be that type at runtime.
                    return (ReadOnlyCollection<string>)(object)hybridReportParameterInfo.Values;
                }
            }
            return null;
        }

        /// <summary>
        /// Clear report parameters
        /// </summary>
        /// <param name="reportName"></param>
        public void ClearReportParameters(string reportName)
        {
            // Use reflection to instantiate the ReportParameterCollection
            object reportParameterCollection = Activator.CreateInstance(_reportParameterCollectionType);

            // Reset the ReportParameterInfoCollection for the ReportInfo
            ReportInfoCollection[reportName].ReportParameterCollection = reportParameterCollection;
        }

        /// <summary>
        /// Set changed report parameter
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        public void UpdateReportParameter(string reportName, string parameterName, string[] values)
        {
            // Clear the parameters if null.
            if (ReportInfoCollection[reportName].ReportParameterCollection == null)
            {
                ClearReportParameters(reportName);
            }

            // Var for report parameter collection
            dynamic reportParameterCollection = ReportInfoCollection[reportName].ReportParameterCollection;


            if (values != null)
            {
                // Find any attempts to pass blank values if they are not allowed
                var hybridReportParameterInfo = ReportInfoCollection[reportName].HybridReportParameterInfoCollection[parameterName];
                // Blank and empty entries are dropped only when the parameter disallows blanks. A
                // parameter missing from the info collection keeps its values unchanged.
                if (hybridReportParameterInfo != null && hybridReportParameterInfo.AllowBlank == false)
                {
                    values = values.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                }
            }

            // An empty array would make the viewer show an empty string. A single null element is
            // passed instead so the parameter reads as null.
            if (values == null || values.Length == 0)
            {
                // Setting it to an empty array causes the values string to be empty not "(null)" as expected
                values = new string[1];
            }

            dynamic reportParameter = Activator.CreateInstance(_reportParameterType,
                new object[] { parameterName, values });

            // Clear the existing parameter before adding the updated value
            if (reportParameterCollection[parameterName] != null)
            {
                reportParameterCollection.Remove(reportParameterCollection[parameterName]);
            }

            reportParameterCollection.Add(reportParameter);
        }

        /// <summary>
        /// Updated changed report parameter
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        public void UpdateReportParameter(string reportName, string parameterName, string value)
        {
            // A single value is wrapped in an array. A null value therefore becomes a one-element
            // array holding null, which the overload above keeps unless blanks are disallowed.
            UpdateReportParameter(reportName, parameterName, new[] { value });
        }

        public void EvaluateReportAvailableParameterValues(string reportName)
        {
            var reportParameterInfoCollection = ReportInfoCollection[reportName].HybridReportParameterInfoCollection;
            var dataSet = ReportInfoCollection[reportName].ReportDataSet;

            if (reportParameterInfoCollection != null && dataSet != null)
            {
                foreach (var hybridReportParameterInfo in reportParameterInfoCollection)
                {
                    if (!string.IsNullOrEmpty(hybridReportParameterInfo.ValidValuesDataSetName))
                    {
                        // Valid values are rebuilt from scratch on each call. The list is created
                        // before the table lookup, so a missing table leaves an empty list rather
                        // than stale values.
                        hybridReportParameterInfo.ValidValues = new List<HybridValidValue>();

                        // Each row supplies one label/value pair read from the configured field
                        // names. A missing column throws, and a DBNull field becomes an empty
                        // string.
                        DataTable validValuesDataTable = ReportInfoCollection[reportName].ReportDataSet.Tables[hybridReportParameterInfo.ValidValuesDataSetName];

                        if (validValuesDataTable != null)
                        {
                            foreach (DataRow dataRow in validValuesDataTable.Rows)
                            {
                                hybridReportParameterInfo.ValidValues.Add(
                                    new HybridValidValue()
                                    {
                                        Label = dataRow[hybridReportParameterInfo.ValidValuesLabelField].ToString(),
                                        Value = dataRow[hybridReportParameterInfo.ValidValuesValueField].ToString()
                                    });
                            }
                        }
                    }
                }
            }
        }



        #endregion Store/Method for Settings in ReportInfoCollection objects

        #endregion Methods
    }
}
