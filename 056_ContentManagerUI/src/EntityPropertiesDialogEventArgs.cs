using ContentManager.UI.ViewModels.LiveData;
using System;
using System.Windows.Forms;

namespace ContentManager.UI
{
        /// <summary>
        /// Carries either a Form or a view model, never both; the other property stays null.
        /// </summary>
        public class EntityPropertiesDialogEventArgs : EventArgs
        {
            public Form? Dialog { get; }

            public ILayoutDialogViewModel? ViewModel { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="EntityPropertiesDialogEventArgs"/> class.
            /// </summary>
            public EntityPropertiesDialogEventArgs(Form dialog)
            {
                Dialog = dialog;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="EntityPropertiesDialogEventArgs"/> class.
            /// </summary>
            public EntityPropertiesDialogEventArgs(ILayoutDialogViewModel viewModel)
            {
                ViewModel = viewModel;
            }
        }
}
