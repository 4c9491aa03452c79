/*
 * Holds a table-valued app parameter as a list of string dictionaries, one per row. The rows are
 * filled from the current value or else the fallback, each parsed as JSON associative arrays.
 * Editing goes through the virtual Edit and EditImpl pair, and a confirmed dialog replaces the
 * rows. Clearing reloads the fallback rows. In edit mode, a non-empty table is converted back to
 * JSON as the result. AppContentFeedParameterViewModel stores content feed entries in the same
 * rows, keyed by ContentId and ContentName, and looks up names for entries the dialog returns
 * without data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZALVATRO.Import.Apps;
using ZalvaTro.Download.Context;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.Apps
{
    public class AppTableParameterViewModel : AppParameterViewModel
    {
        #region Fields
        private readonly IAppConfigurationDialogRequests _appDialogRequests;
        private IRelayCommand _editTableCommand;
        private readonly List<IDictionary<string, string>> _tableData = new List<IDictionary<string, string>>();
        #endregion

        #region Construction
        public AppTableParameterViewModel(
            SignAppMetaParameter metaParameter,
            IPlayerContext context,
            Translations translations,
            AppConfigValueInfo valueInfo,
            ParameterControlInfo controlInfo,
            IAppConfigurationDialogRequests dialogRequests)
            : base(metaParameter, context, translations, valueInfo, controlInfo)
        {
            _appDialogRequests = dialogRequests;

            // A non-empty current value wins. Otherwise the fallback is run through MarkupValue
            // before parsing, and with neither the table starts empty.
            if (!String.IsNullOrEmpty(valueInfo.CurrentValue))
            {
                _tableData.AddRange(ParameterControlInfo.JsonAssociativeArraysToTable(valueInfo.CurrentValue));
            }
            else if (!String.IsNullOrEmpty(MarkupValue(valueInfo.FallbackValue)))
            {
                _tableData.AddRange(ParameterControlInfo.JsonAssociativeArraysToTable(MarkupValue(valueInfo.FallbackValue)));
            }
        }
        #endregion

        #region Public Properties
        public IRelayCommand EditTableCommand => _editTableCommand ??= new RelayCommand(Edit);
        public override string StringResultValue
        {
            get
            {
                string result = null;
                // An empty table yields null, the same as being outside edit mode.
                if (IsInEditMode && _tableData.Any())
                {
                    if (!ParameterControlInfo.TryConvertTableToJsonAssociativeArrays(_tableData, out result))
                    {
                        // A failed conversion returns this literal text as the result instead of
                        // null.
                        result = "Invalid table data";
                    }
                }

                return result;
            }
        }
        #endregion

        #region Protected Methods
        protected override void ClearValue()
        {
            // Rows are replaced, not merged. The emptiness check uses the raw FallbackValue, while
            // parsing uses its MarkupValue form.
            _tableData.Clear();
            if (!String.IsNullOrEmpty(FallbackValue))
            {
                _tableData.AddRange(ParameterControlInfo.JsonAssociativeArraysToTable(MarkupValue(FallbackValue)));
            }
            IsInEditMode = false;
            OnParameterValueChanged();
        }

        protected override string GetFallbackDisplayText(string fallbackValue)
        {
            return "(table data)";
        }

        protected virtual void EditImpl()
        {
            // The editor gets the live row list, the translations and the column names. Only a
            // true return replaces the rows, and a null returned table leaves the table empty.
            if (AppDialogRequests.ShowTableEditor(_tableData, ParameterTranslations, ControlInfo.ColumnNames, out var tableData))
            {
                _tableData.Clear();
                if (tableData != null)
                {
                    _tableData.AddRange(tableData);
                }

                OnParameterValueChanged();
            }
        }
        #endregion

        #region Protected Properties
        protected List<IDictionary<string, string>> TableData => _tableData;

        protected IAppConfigurationDialogRequests AppDialogRequests => _appDialogRequests;
        #endregion

        #region Private Methods
        /// <summary>
        /// The command binds to this virtual method, which defers to EditImpl, so subclasses can
        /// override either step.
        /// </summary>
        protected virtual void Edit()
        {
            EditImpl();
        }
        #endregion
    }

    /// <summary>
    /// Stores content feed entries as table rows and replaces the generic table editor with a
    /// content feed dialog.
    /// </summary>
    public class AppContentFeedParameterViewModel : AppTableParameterViewModel
    {
        #region Constants
        private const string ContentIdField = "ContentId";
        private const string ContentNameField = "ContentName";
        #endregion

        #region Fields
        private readonly IDataLookupHelper _dataHelper;
        #endregion

        #region Construction
        public AppContentFeedParameterViewModel(
            SignAppMetaParameter metaParameter,
            IPlayerContext context,
            Translations translations,
            AppConfigValueInfo valueInfo,
            ParameterControlInfo controlInfo,
            IAppConfigurationDialogRequests dialogRequests,
            IDataLookupHelper dataHelper)
            : base(metaParameter, context, translations, valueInfo, controlInfo, dialogRequests)
        {
            _dataHelper = dataHelper;
        }
        #endregion

        #region Public Properties
        public string ContentFeedStringValue
        {
            get
            {
                var numeric = TableData.Count;
                var itemText = (numeric == 1) ? "item" : "items";

                if (numeric != 0)
                {
                    return $"{TableData.Count} {itemText}";
                }
                return "<none>";
            }
        }
        #endregion

        #region Protected Methods
        protected override void ClearValue()
        {
            base.ClearValue();
            OnPropertyChanged(nameof(ContentFeedStringValue));
        }

        protected override void EditImpl()
        {
            var validContentIdList = new List<AppContentFeedTableData>();
            // Only rows whose ContentId parses as a GUID are passed to the dialog. An accepted
            // dialog replaces every row, so any other rows are dropped at that point.
            foreach (Dictionary<string, string> existingDataRow in TableData)
            {
                if (existingDataRow.ContainsKey(ContentIdField) &&
                    Guid.TryParse(existingDataRow[ContentIdField], out var existingGuid))
                {
                    validContentIdList.Add(new AppContentFeedTableData(existingGuid, existingDataRow));
                }
            }

            if (AppDialogRequests.ShowContentFeedDialog(validContentIdList, ControlInfo.ContentTypes, out var returnedTableData))
            {
                TableData.Clear();
                
                foreach (var tableRowData in returnedTableData)
                {
                    var dataRow = new Dictionary<string, string>();
                    // A returned entry with no table data is rebuilt from its content id, and its
                    // name comes from the data lookup. The name is null when no content is found.
                    if (!tableRowData.TableData.Any())
                    {
                        var guid = tableRowData.ContentId;
                        var contentName = _dataHelper.FindContent(guid)?.Name;
                        dataRow[ContentIdField] = guid.ToString();
                        dataRow[ContentNameField] = contentName;
                    }
                    else
                    {
                        // Otherwise every returned key/value pair is copied as is, so rows can
                        // carry columns besides ContentId and ContentName.
                        foreach (var tableData in tableRowData.TableData)
                        {
                            dataRow[tableData.Key] = tableData.Value;
                        }
                    }

                    TableData.Add(dataRow);
                }

                // The summary text and the parameter value change are raised only after all rows
                // have been rebuilt.
                OnPropertyChanged(nameof(ContentFeedStringValue));
                OnParameterValueChanged();
            }
        }
        #endregion
    }
}
