/*
 * Common base for workflow view models. It holds the required item and data helper plus a preview
 * size. It also exposes a preview command and the Closing and PreviewRequested events that hosting
 * dialogs handle.
 */
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Preview;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Drawing;
using System.Windows.Input;

namespace ContentManager.UI.Workflow
{
    public abstract class WorkflowViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        public WorkflowViewModelBase(IDataProviderHelper dataHelper, IWorkflowItem workflowItem, Size previewSize)
        {
            // Both dependencies are checked here, so derived classes and dialogs can use them
            // without null checks.
            WorkflowItem = workflowItem ?? throw new ArgumentNullException(nameof(workflowItem));
            DataHelper = dataHelper ?? throw new ArgumentNullException(nameof(dataHelper));
            PreviewSize = previewSize;
        }

        private ICommand _previewCommand = null;

        public ICommand PreviewCommand
        {
            get
            {
                if (_previewCommand == null)
                    _previewCommand = new RelayCommand(OnPreviewRequested, CanPreviewItem);

                return _previewCommand;
            }
        }

        public IWorkflowItem WorkflowItem { get; private set; }
        public IDataProviderHelper DataHelper { get; private set; }
        public Size PreviewSize { get; }

        protected bool CanPreviewItem()
        {
            return WorkflowItem is Content;
        }


        public event EventHandler<EventArgs> Closing;

        protected void OnClosing()
        {
            // When nothing is subscribed, the event is skipped.
            Closing?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> PreviewRequested;

        protected void OnPreviewRequested()
        {
            PreviewRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
