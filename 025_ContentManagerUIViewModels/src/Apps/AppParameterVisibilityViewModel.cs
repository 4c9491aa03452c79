using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Apps
{
    /// <summary>
    /// A view model that supports customization of app parameter visibility expressions.
    /// </summary>
    public class AppParameterVisibilityViewModel : MvvmViewModelBase
    {
        #region Class Data
        /// <summary>
        /// The visibility expression text.
        /// </summary>
        private string _expressionText;
        #endregion


        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AppParameterVisibilityViewModel"/> class.
        /// </summary>
        public AppParameterVisibilityViewModel()
        {
        }
        #endregion


        #region Public Properties
        /// <summary>
        /// Gets or sets the expression text.
        /// </summary>
        /// <value>
        /// The expression text.
        /// </value>
        public string ExpressionText
        {
            get { return _expressionText; }
            // SetProperty raises change notification only when the text differs.
            set { SetProperty(ref _expressionText, value); }
        }
        #endregion
    }
}
