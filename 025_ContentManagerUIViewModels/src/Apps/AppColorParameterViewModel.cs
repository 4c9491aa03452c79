/*
 * Backs a color app parameter by using the string parameter's StringValue as the color text and
 * opening a color picker through the injected dialog requests. ColorStringValue is computed from
 * StringValue, so clearing and editing both raise its change notification as well.
 */
using System;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZALVATRO.Import.Apps;
using ZalvaTro.Download.Context;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.Apps
{
    public class AppColorParameterViewModel : AppStringParameterViewModel
    {
        #region Fields
        private readonly IAppConfigurationDialogRequests _appDialogRequests;

        private IRelayCommand _editColorCommand;
        #endregion

        #region Construction
        public AppColorParameterViewModel(
            SignAppMetaParameter metaParameter,
            IPlayerContext context,
            Translations translations,
            AppConfigValueInfo valueInfo,
            ParameterControlInfo controlInfo,
            IAppConfigurationDialogRequests dialogRequests)
            : base(metaParameter, context, translations, valueInfo, controlInfo)
        {
            _appDialogRequests = dialogRequests;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Empty or whitespace StringValue shows the constant "#00000000" instead, so a bound color
        /// control always receives a non-empty string.
        /// </summary>
        public string ColorStringValue => !String.IsNullOrWhiteSpace(StringValue) ? StringValue : "#00000000";

        public IRelayCommand EditColorCommand => _editColorCommand ??= new RelayCommand(Edit);
        #endregion

        #region Protected Properties
        protected IAppConfigurationDialogRequests AppDialogRequests => _appDialogRequests;
        #endregion

        #region Protected Methods
        protected override void ClearValue()
        {
            base.ClearValue();
            // The base clear changes StringValue, but this derived property needs its own
            // notification to refresh.
            OnPropertyChanged(nameof(ColorStringValue));
        }
        #endregion

        #region Private Methods
        private void Edit()
        {
            // The picker opens on the raw StringValue, and a false return leaves the value
            // untouched.
            if (_appDialogRequests.ShowColorPickerDialog(StringValue, out var colorString))
            {
                StringValue = colorString;
                OnPropertyChanged(nameof(ColorStringValue));
            }
        }
        #endregion
    }
}
