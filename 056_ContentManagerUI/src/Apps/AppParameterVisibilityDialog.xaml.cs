namespace ContentManager.UI.Apps
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Provides a user interface for editing visibility filters.
    /// </summary>
    public partial class AppParameterVisibilityDialog
        : Window
    {
        /// <summary>
        /// Initializes an instance of the <see cref="AppParameterVisibilityDialog"/> class.
        /// </summary>
        /// <param name="viewModel">An <see cref="AppParameterVisibilityViewModel"/>.</param>
        public AppParameterVisibilityDialog( ViewModels.Apps.AppParameterVisibilityViewModel viewModel )
            : this()
        {
            // Reject a missing view model here, since the bindings would otherwise fail silently.
            if ( viewModel == null )
                throw new System.ArgumentException( $"A view model must be supplied.", "viewModel" );

            DataContext = viewModel;
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="control">A <see cref="System.Windows.Forms.Control"/> that is the owner of the dialog.</param>
        /// <returns>A <see cref="System.Nullable{bool}"/> indicating whether the user clicked OK (true), or Cancel (false).</returns>
        public bool? ShowFromWinForms( System.Windows.Forms.Control control )
        {
            // Lets a Windows Forms control own this WPF window, so it is shown as a modal child of
            // that form.
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms( this, control );
        }

        private AppParameterVisibilityDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click( object sender, RoutedEventArgs e )
        {
            // Setting DialogResult closes a modal window; without it the dialog would stay open.
            DialogResult = true;
        }
    }
}
