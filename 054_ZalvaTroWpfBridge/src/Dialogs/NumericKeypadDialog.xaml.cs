/*
 * Shows a modal numeric keypad that collects digits, masks them with asterisks, and closes on OK
 * or Cancel. Digit, OK and Cancel presses, whether from buttons or from the key handler, all
 * travel as messages through MVVM Light's default messenger. The dialog view model takes digit
 * messages and appends them to UserInput, while the window takes OK and Cancel messages and sets
 * DialogResult. A dispatcher timer starts once the content renders, restarts on each digit, and
 * sends Cancel if no digit arrives within the timeout (ten seconds by default).
 */
namespace ZalvaTro.WpfBridge.Dialogs {
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Messaging;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for NumericKeypadDialog.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "HeuristicUnreachableCode")]
    public partial class NumericKeypadDialog : Window {

        private readonly NumericKeypadDialogViewModel _viewModel;

        public NumericKeypadDialog() {

            InitializeComponent();

            // _keypad is a named element from the XAML, so InitializeComponent must run first. The
            // dialog view model shares that element's view model, so key presses and timeouts send
            // messages the same way button clicks do.
            DataContext = _viewModel = new NumericKeypadDialogViewModel(_keypad.ViewModel);

            // The default messenger delivers to every recipient registered for a message type, so
            // these handlers react to any OK or Cancel sent while this window is registered.
            Messenger.Default.Register<NumericKeypadViewModel.OkClickMessage>(this, HandleKeypadOkClick);
            Messenger.Default.Register<NumericKeypadViewModel.CancelClickMessage>(this, HandleKeypadCancelClick);
        }

        public NumericKeypadDialogViewModel ViewModel => _viewModel;

        /// <summary>
        /// The timeout starts only after the window first renders, so load time is not counted
        /// against the user.
        /// </summary>
        protected override void OnContentRendered(EventArgs e) {
            base.OnContentRendered(e);
            _viewModel.StartTimeoutTimer();
        }

        /// <summary>
        /// Both recipients are unregistered here; otherwise later keypad messages would still reach
        /// the closed window and its view model.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            _viewModel.Unregister();
            Messenger.Default.Unregister(this);
            base.OnClosed(e);
        }

        /// <summary>
        /// For a window shown with ShowDialog, setting DialogResult closes it and makes ShowDialog
        /// return this value.
        /// </summary>
        private void HandleKeypadOkClick(NumericKeypadViewModel.OkClickMessage msg) {
            DialogResult = true;
        }

        private void HandleKeypadCancelClick(NumericKeypadViewModel.CancelClickMessage msg) {
            DialogResult = false;
        }

        /// <summary>
        /// Key presses go through the keypad view model's Send methods, so they follow the same
        /// message path as button clicks. Top-row and numeric-pad keys for the same digit send the
        /// same text, and any other key is left unhandled.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e) {

            var viewModel = _viewModel.KeypadViewModel;

            switch (e.Key) {
                case Key.Enter:
                    viewModel.SendOkClick();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    viewModel.SendCancelClick();
                    e.Handled = true;
                    break;
                case Key.D0:  case Key.NumPad0:  viewModel.SendDigitClick("0"); e.Handled = true; break;
                case Key.D1:  case Key.NumPad1:  viewModel.SendDigitClick("1"); e.Handled = true; break;
                case Key.D2:  case Key.NumPad2:  viewModel.SendDigitClick("2"); e.Handled = true; break;
                case Key.D3:  case Key.NumPad3:  viewModel.SendDigitClick("3"); e.Handled = true; break;
                case Key.D4:  case Key.NumPad4:  viewModel.SendDigitClick("4"); e.Handled = true; break;
                case Key.D5:  case Key.NumPad5:  viewModel.SendDigitClick("5"); e.Handled = true; break;
                case Key.D6:  case Key.NumPad6:  viewModel.SendDigitClick("6"); e.Handled = true; break;
                case Key.D7:  case Key.NumPad7:  viewModel.SendDigitClick("7"); e.Handled = true; break;
                case Key.D8:  case Key.NumPad8:  viewModel.SendDigitClick("8"); e.Handled = true; break;
                case Key.D9:  case Key.NumPad9:  viewModel.SendDigitClick("9"); e.Handled = true; break;
            }
        }
    }

    public class NumericKeypadDialogViewModel: ViewModelBase {

        private readonly NumericKeypadViewModel _keypadViewModel;

        private string _caption = string.Empty;
        private string _userInput = string.Empty;
        /// <summary>
        /// Created disabled; it runs only after StartTimeoutTimer and fires at most once, because
        /// Timer_Tick stops the timer and detaches itself.
        /// </summary>
        private readonly DispatcherTimer _timeoutTimer;

        public NumericKeypadDialogViewModel(NumericKeypadViewModel keypadViewModel) {
            _keypadViewModel = keypadViewModel;

            // Digit messages are the only ones this view model consumes; OK and Cancel go to the
            // window.
            Messenger.Default.Register<NumericKeypadViewModel.DigitClickMessage>(this, HandleKeypadDigitClick);

            _timeoutTimer = new DispatcherTimer {
                IsEnabled = false
            };
            _timeoutTimer.Tick += Timer_Tick;
            // Default inactivity limit; the Timeout property reads and writes the timer's Interval
            // directly.
            Timeout = TimeSpan.FromSeconds(10);
        }

        public NumericKeypadViewModel KeypadViewModel => _keypadViewModel;

        /// <summary>
        /// Called from the window's OnClosed. It detaches the tick handler so a pending tick cannot
        /// send Cancel after closing, and it removes all of this instance's messenger
        /// registrations.
        /// </summary>
        public void Unregister() {
            _timeoutTimer.Tick -= Timer_Tick;
            Messenger.Default.Unregister(this);
        }

        public void StartTimeoutTimer() {
            _timeoutTimer.Start();
        }

        public TimeSpan Timeout {
            get => _timeoutTimer.Interval;
            set => _timeoutTimer.Interval = value;
        }

        /// <summary>
        /// Stops the timer and detaches the handler before sending Cancel; the window then receives
        /// that message and closes with DialogResult false.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e) {
            _timeoutTimer.Stop();
            _timeoutTimer.Tick -= Timer_Tick;
            _keypadViewModel.SendCancelClick();
        }

        /// <summary>
        /// Appends the digit and, if the timer is running, restarts it so the full timeout counts
        /// from the latest digit. With the ten-second default, a digit at 7 s moves cancellation to
        /// 17 s. Digits that arrive before the timer starts do not start it.
        /// </summary>
        private void HandleKeypadDigitClick(NumericKeypadViewModel.DigitClickMessage msg) {
            UserInput += msg.Value;

            if (_timeoutTimer.IsEnabled) {
                _timeoutTimer.Stop();
                _timeoutTimer.Start();
            }
        }

        /// <summary>
        /// Null is stored as an empty string, so bindings never receive null.
        /// </summary>
        public string Caption {
            get => _caption;
            set {
                if (value is null) {
                    value = string.Empty;
                }

                if (_caption != value) {
                    _caption = value;
                    RaisePropertyChanged(() => Caption);
                }
            }
        }

        /// <summary>
        /// Holds the unmasked digits; MaskedUserInput is derived from them, so both notifications
        /// are raised on each change.
        /// </summary>
        public string UserInput {
            get => _userInput;
            set {
                if (value is null) {
                    value = string.Empty;
                }

                if (_userInput != value) {
                    _userInput = value;
                    RaisePropertyChanged(() => UserInput);
                    RaisePropertyChanged(() => MaskedUserInput);
                }
            }
        }

        /// <summary>
        /// One asterisk per entered character, so "4071" becomes "****" and empty input gives an
        /// empty string.
        /// </summary>
        public string MaskedUserInput => new string('*',
            UserInput is { } ? UserInput.Length : 0
        );
    }

    /// <summary>
    /// Holds the appearance settings for the digit and command buttons and sends the keypad's click
    /// messages; each setter raises a notification only when the value actually changes.
    /// </summary>
    public class NumericKeypadViewModel: ViewModelBase {

        #region Digit button properties

        /// <summary>
        /// Default fonts and brushes are read from the system settings once, when each instance is
        /// created.
        /// </summary>
        private FontFamily _digitFontFamily = SystemFonts.CaptionFontFamily;
        /// <summary>Digit button font family (default: <see cref="SystemFonts.CaptionFontFamily"/>).</summary>
        public FontFamily DigitFontFamily {
            get => _digitFontFamily;
            set {
                if (_digitFontFamily != value) {
                    _digitFontFamily = value;
                    RaisePropertyChanged(() => DigitFontFamily);
                }
            }
        }

        private FontStyle _digitFontStyle = SystemFonts.CaptionFontStyle;
        /// <summary>Digit button font style (default: <see cref="SystemFonts.CaptionFontStyle"/>).</summary>
        public FontStyle DigitFontStyle {
            get => _digitFontStyle;
            set {
                if (_digitFontStyle != value) {
                    _digitFontStyle = value;
                    RaisePropertyChanged(() => DigitFontStyle);
                }
            }
        }

        private FontWeight _digitFontWeight = SystemFonts.CaptionFontWeight;
        /// <summary>Digit button font weight (default: <see cref="SystemFonts.CaptionFontWeight"/>).</summary>
        public FontWeight DigitFontWeight {
            get => _digitFontWeight;
            set {
                if (_digitFontWeight != value) {
                    _digitFontWeight = value;
                    RaisePropertyChanged(() => DigitFontWeight);
                }
            }
        }

        private double _digitFontSize = 32.0;
        /// <summary>Digit button font size (default: 32).</summary>
        public double DigitFontSize {
            get => _digitFontSize;
            set {
                if (_digitFontSize != value) {
                    _digitFontSize = value;
                    RaisePropertyChanged(() => DigitFontSize);
                }
            }
        }

        private Brush _digitButtonForeground = SystemColors.ActiveCaptionTextBrush;
        /// <summary>Digit button foreground brush (default: <see cref="SystemColors.ActiveCaptionTextBrush"/>).</summary>
        public Brush DigitButtonForeground {
            get => _digitButtonForeground;
            set {
                if (_digitButtonForeground != value) {
                    _digitButtonForeground = value;
                    RaisePropertyChanged(() => DigitButtonForeground);
                }
            }
        }

        private Brush _digitButtonBackground = SystemColors.ActiveCaptionBrush;
        /// <summary>Digit button background brush (default: <see cref="SystemColors.ActiveCaptionBrush"/>).</summary>
        public Brush DigitButtonBackground {
            get => _digitButtonBackground;
            set {
                if (_digitButtonBackground != value) {
                    _digitButtonBackground = value;
                    RaisePropertyChanged(() => DigitButtonBackground);
                }
            }
        }

        #endregion

        #region Command button properties

        private FontFamily _commandFontFamily = SystemFonts.CaptionFontFamily;
        /// <summary>Command button font family (default: <see cref="SystemFonts.CaptionFontFamily"/>).</summary>
        public FontFamily CommandFontFamily {
            get => _commandFontFamily;
            set {
                if (_commandFontFamily != value) {
                    _commandFontFamily = value;
                    RaisePropertyChanged(() => CommandFontFamily);
                }
            }
        }

        private FontStyle _commandFontStyle = SystemFonts.CaptionFontStyle;
        /// <summary>Command button font style (default: <see cref="SystemFonts.CaptionFontStyle"/>).</summary>
        public FontStyle CommandFontStyle {
            get => _commandFontStyle;
            set {
                if (_commandFontStyle != value) {
                    _commandFontStyle = value;
                    RaisePropertyChanged(() => CommandFontStyle);
                }
            }
        }

        private FontWeight _commandFontWeight = SystemFonts.CaptionFontWeight;
        /// <summary>Command button font weight (default: <see cref="SystemFonts.CaptionFontWeight"/>).</summary>
        public FontWeight CommandFontWeight {
            get => _commandFontWeight;
            set {
                if (_commandFontWeight != value) {
                    _commandFontWeight = value;
                    RaisePropertyChanged(() => CommandFontWeight);
                }
            }
        }

        private double _commandFontSize = 24.0;
        /// <summary>Command button font size (default: 24).</summary>
        public double CommandFontSize {
            get => _commandFontSize;
            set {
                if (_commandFontSize != value) {
                    _commandFontSize = value;
                    RaisePropertyChanged(() => CommandFontSize);
                }
            }
        }

        private Brush _commandButtonForeground = SystemColors.ActiveCaptionTextBrush;
        /// <summary>Command button foreground brush (default: <see cref="SystemColors.ActiveCaptionTextBrush"/>).</summary>
        public Brush CommandButtonForeground {
            get => _commandButtonForeground;
            set {
                if (_commandButtonForeground != value) {
                    _commandButtonForeground = value;
                    RaisePropertyChanged(() => CommandButtonForeground);
                }
            }
        }

        private Brush _commandButtonBackground = SystemColors.ControlBrush;
        /// <summary>Command button background brush (default: <see cref="SystemColors.ControlBrush"/>).</summary>
        public Brush CommandButtonBackground {
            get => _commandButtonBackground;
            set {
                if (_commandButtonBackground != value) {
                    _commandButtonBackground = value;
                    RaisePropertyChanged(() => CommandButtonBackground);
                }
            }
        }

        #endregion

        /// <summary>
        /// Received by NumericKeypadDialogViewModel, which appends the text to UserInput as given,
        /// so a longer string is appended whole.
        /// </summary>
        public void SendDigitClick(string digitValue) {
            Messenger.Default.Send(new DigitClickMessage(digitValue));
        }

        /// <summary>
        /// Received by NumericKeypadDialog, which then closes with DialogResult true.
        /// </summary>
        public void SendOkClick() {
            Messenger.Default.Send(new OkClickMessage());
        }

        /// <summary>
        /// Sent by the Escape key, by the timeout, and by any other caller; the dialog closes with
        /// DialogResult false.
        /// </summary>
        public void SendCancelClick() {
            Messenger.Default.Send(new CancelClickMessage());
        }

        /// <summary>
        /// Carries the pressed digit's text; it cannot be changed after construction.
        /// </summary>
        public class DigitClickMessage {
            private readonly string _value;

            public DigitClickMessage(string value) => _value = value;

            public string Value => _value;
        }

        /// <summary>
        /// Empty marker types; the messenger routes by message type alone, so they need no data.
        /// </summary>
        public class OkClickMessage { }

        public class CancelClickMessage { }
    }
}
