/*
 * Edits an app parameter whose value is a TextFormat stored as JSON. The constructor parses the
 * current value, or else the marked-up fallback, with the ZalvaTro JSON parser. The editor dialog
 * and clearing both replace the held TextFormat and raise changes for the summary text and the
 * parameter value. A result string exists only in edit mode, produced by serializing a
 * TextFormatModel wrapper with System.Text.Json.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZALVATRO.Import.Apps;
using ZalvaTro.Download.Context;
using ZalvaTro.Serialization;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.Apps
{
    public class AppTextFormatParameterViewModel : AppParameterViewModel
    {
        #region Fields
        private readonly IAppConfigurationDialogRequests _appDialogRequests;

        private TextFormat _textFormatValue;
        private IRelayCommand _editTextFormatCommand;
        #endregion

        #region Construction
        public AppTextFormatParameterViewModel(
            SignAppMetaParameter metaParameter,
            IPlayerContext context,
            Translations translations,
            AppConfigValueInfo valueInfo,
            ParameterControlInfo controlInfo,
            IAppConfigurationDialogRequests dialogRequests)
            : base(metaParameter, context, translations, valueInfo, controlInfo)
        {
            _appDialogRequests = dialogRequests;

            var fallbackValue = MarkupValue(valueInfo.FallbackValue);
            // A current value that is empty or fails to parse falls through to the fallback. If
            // both fail, the format stays null.
            if ((!string.IsNullOrEmpty(valueInfo.CurrentValue)
                 && JsonSerializer.TryParseJsonString(valueInfo.CurrentValue, out TextFormat textFormatValue))
                || (!string.IsNullOrEmpty(fallbackValue)
                    && JsonSerializer.TryParseJsonString(fallbackValue, out textFormatValue)))
            {
                _textFormatValue = textFormatValue;
            }
        }
        #endregion

        #region Public Properties
        public IRelayCommand EditTextFormatCommand => _editTextFormatCommand ??= new RelayCommand(Edit);

        public string TextFormatStringValue => _textFormatValue?.ToString() ?? "<none>";

        public override string StringResultValue
        {
            get
            {
                string result = null;
                if (IsInEditMode && _textFormatValue != null)
                {
                    // The full name is needed because plain JsonSerializer here resolves to the
                    // ZalvaTro.Serialization type that is used for parsing.
                    result = System.Text.Json.JsonSerializer.Serialize(new TextFormatModel(_textFormatValue),
                        JsonUtil.SerializerOptions);
                }

                return result;
            }
        }
        #endregion

        #region Protected Methods
        protected override void ClearValue()
        {
            // If the fallback is missing or unparsable, the format is set to null instead of
            // keeping the edited one.
            if (!string.IsNullOrEmpty(FallbackValue)
                && JsonSerializer.TryParseJsonString(MarkupValue(FallbackValue), out TextFormat textFormatValue))
            {
                _textFormatValue = textFormatValue;
            }
            else
            {
                _textFormatValue = null;
            }

            IsInEditMode = false;
            OnPropertyChanged(nameof(TextFormatStringValue));
            OnParameterValueChanged();
        }

        protected override string GetFallbackDisplayText(string fallbackValue)
        {
            return "(text format data)";
        }

        private void Edit()
        {
            // Only a confirmed dialog replaces the format, and the returned value is taken as is,
            // including null.
            if (_appDialogRequests.ShowTextFormatEditor(_textFormatValue, out var textFormatValue))
            {
                _textFormatValue = textFormatValue;
                OnPropertyChanged(nameof(TextFormatStringValue));
                OnParameterValueChanged();
            }
        }
        #endregion
    }
}
