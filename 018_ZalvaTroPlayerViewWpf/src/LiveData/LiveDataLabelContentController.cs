/*
 * Keeps a label view model and, when a subclass opts in through WantTextFormatBinding, the
 * WpfTextFormatViewModel held in its TextFormat, subscribing to PropertyChanged on each and
 * forwarding changes to virtual hooks. Binding a new label view model first unhooks the old one
 * together with its text format. A "TextFormat" change on the label view model rebinds the text
 * format. Dispose unhooks both, and afterwards label binds and change notifications are ignored.
 */
using System;
using System.Windows.Controls;
using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    /// <summary>
    /// Handles the binding between a LabelViewModel, its text format and the label content
    /// </summary>
    internal abstract class LiveDataLabelContentController : IDisposable
    {
        protected LabelViewModel LabelViewModel { get; private set; }

        protected WpfTextFormatViewModel TextFormatViewModel { get; private set; }

        public void BindToLabelViewModel(LabelViewModel labelViewModel)
        {
            if (IsDisposed)
                return;
            // Rebinding the same instance returns early, so no hooks run again.
            if (ReferenceEquals(labelViewModel, LabelViewModel))
                return;

            // This also drops the text format binding, so TextFormatViewModel is null when
            // HandleLabelViewModelChanged runs and is only set afterwards by
            // RefreshTextFormatBinding.
            UnhookLabelViewModel();

            LabelViewModel = labelViewModel;

            if (LabelViewModel != null)
                LabelViewModel.PropertyChanged += LabelViewModel_PropertyChanged;
            HandleLabelViewModelChanged();
            RefreshTextFormatBinding();
        }

        protected virtual void HandleLabelViewModelChanged()
        {
        }

        void LabelViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsDisposed)
                return;
            // The text format is rebound before the subclass hook sees the change, so the hook
            // finds the new text format.
            if (e.PropertyName == "TextFormat")
            {
                RefreshTextFormatBinding();
            }
            HandleLabelViewModelPropertyChanged(e.PropertyName);
        }

        protected virtual void HandleLabelViewModelPropertyChanged(string propertyName)
        {
        }

        private void RefreshTextFormatBinding()
        {
            // When false, the default, TextFormatViewModel changes only through direct calls to
            // BindToTextFormatViewModel.
            if (WantTextFormatBinding)
            {
                var labelViewModel = LabelViewModel;
                // A TextFormat of any other type binds null, which unhooks the previous text
                // format.
                var viewModel = labelViewModel == null ? null : labelViewModel.TextFormat as WpfTextFormatViewModel;
                BindToTextFormatViewModel(viewModel);
            }
        }

        protected virtual bool WantTextFormatBinding
        {
            get { return false; }
        }

        public void BindToTextFormatViewModel(WpfTextFormatViewModel textFormatViewModel)
        {
            if (ReferenceEquals(textFormatViewModel, TextFormatViewModel))
                return;

            // The change hook runs even when the new value is null.
            UnhookTextFormatViewModel();
            
            TextFormatViewModel = textFormatViewModel;
            
            if (TextFormatViewModel != null)
                TextFormatViewModel.PropertyChanged += TextFormatViewModel_PropertyChanged;
            HandleTextFormatViewModelChanged();
        }

        protected virtual void HandleTextFormatViewModelChanged()
        {
        }

        private void TextFormatViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsDisposed)
                return;
            HandleTextFormatViewModelPropertyChanged(e.PropertyName);
        }

        protected virtual void HandleTextFormatViewModelPropertyChanged(string propertyName)
        {
        }

        private void UnhookLabelViewModel()
        {
            var oldViewModel = LabelViewModel;
            // The property is cleared before unsubscribing from the old instance.
            LabelViewModel = null;
            if (oldViewModel != null)
                oldViewModel.PropertyChanged -= LabelViewModel_PropertyChanged;
            UnhookTextFormatViewModel();
        }

        private void UnhookTextFormatViewModel()
        {
            var oldTextFormatViewModel = TextFormatViewModel;
            TextFormatViewModel = null;
            if (oldTextFormatViewModel != null)
                oldTextFormatViewModel.PropertyChanged -= TextFormatViewModel_PropertyChanged;
        }

        #region Dispose

        /// <summary>
        /// The finalizer does not unsubscribe; only Dispose detaches the handlers.
        /// </summary>
        ~LiveDataLabelContentController()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool IsDisposed { get; private set; }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            if (disposing)
            {
                UnhookLabelViewModel();
            }
            IsDisposed = true;
        }

        #endregion
    }
}
