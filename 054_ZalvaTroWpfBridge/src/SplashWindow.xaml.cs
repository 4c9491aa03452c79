/*
 * Splash window that shows fixed labels and bindable progress properties. Each setter raises
 * PropertyChanged only when the value actually changes. SetPhase updates the phase properties and
 * then forces a render pass, so progress shows even while the caller keeps the UI thread busy. The
 * cancel button closes the window and records Canceled only while CanCancel is true.
 */
namespace ZalvaTro.WpfBridge {
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Threading;

    #region Public classes

    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow
		: Window, INotifyPropertyChanged {

		#region Construction

		public SplashWindow ( )
		{
			InitializeComponent();

			this._versionLabel.Content = "6.4.2.15238";
			this._companyLabel.Content = PlayerManagerLink.CompanyInfo.Company;
			this._copyrightLabel.Content = "Copyright © 2024";
			this._websiteLabel.Content = PlayerManagerLink.CompanyInfo.WebsiteUrl;
		}

		#endregion

		#region Public Events

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler? PropertyChanged;

		#endregion

		#endregion

		#region Public Event Handling and Raising Methods

		protected virtual void OnPropertyChanged ( PropertyChangedEventArgs e )
		{
			this.PropertyChanged?.Invoke(this, e);
		}

		#endregion

		#region Public Event Raising Methods

		private void RaisePropertyChanged ( string propertyName )
		{
			this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region Event Handling

		private void CancelButton_Click ( object sender, RoutedEventArgs e )
		{
			if (this.CanCancel) {
				this.Canceled = true;
				this.Close();
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Becomes true only through the cancel button while CanCancel is set, and never goes back
		/// to false.
		/// </summary>
		public bool Canceled { get; private set; }

		public bool CanCancel {
			get {
				return this._canCancel;
			}
			set {
				if (this._canCancel != value) {
					this._canCancel = value;
					this.RaisePropertyChanged("CanCancel");
				}
			}
		}

		public string ProductName {
			get {
				return this._productName;
			}
			set {
				if (this._productName != value) {
					this._productName = value;
					this.RaisePropertyChanged("ProductName");
				}
			}
		}

		public string PhaseText {
			get {
				return this._phaseText;
			}
			set {
				if (this._phaseText != value) {
					this._phaseText = value;
					this.RaisePropertyChanged("PhaseText");
				}
			}
		}

		public Int32 PhaseNumber {
			get {
				return this._phaseNumber;
			}
			set {
				if (this._phaseNumber != value) {
					this._phaseNumber = value;
					this.RaisePropertyChanged("PhaseNumber");
				}
			}
		}

		public Int32 TotalPhases {
			get {
				return this._totalPhases;
			}
			set {
				if (this._totalPhases != value) {
					this._totalPhases = value;
					this.RaisePropertyChanged("TotalPhases");
				}
			}
		}

		#endregion

		#region Public methods

		public void SetPhase ( string text, Int32 phaseNumber, Int32 totalPhases )
		{
			this.PhaseText = text;
			this.TotalPhases = totalPhases;
			this.PhaseNumber = phaseNumber;

			// Each call blocks until the dispatcher has processed pending work at Render priority,
			// so the changed values are painted before SetPhase returns.
			Update(this._progressLabel);
			Update(this._progressBar);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// A synchronous Invoke of an empty delegate at Render priority returns only after queued
		/// work at that priority or higher, including layout and rendering, has run; the element
		/// only supplies the dispatcher.
		/// </summary>
		private static void Update ( UIElement uiElement )
		{
			uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
		}

		private static readonly Action EmptyDelegate = delegate () { };

		#endregion

		#region Private variables

		private bool _canCancel = false;
		private Int32 _phaseNumber = 0;
		private String _productName = string.Empty;
		private string _phaseText = string.Empty;
		/// <summary>
		/// Until SetPhase is called, progress reads 0 of 100.
		/// </summary>
		private Int32 _totalPhases = 100;

		#endregion

	} // end class

	#endregion

} // end namespace
