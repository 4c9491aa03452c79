using System.ComponentModel;
using System.Linq;

namespace ZalvaTro.WpfBridge {

    /// <summary>
    /// Data for an invite code.
    /// </summary>
    public class InviteCodeModel : INotifyPropertyChanged {

        #region InviteCode

        /// <summary>
        /// The name/key of the <see cref="InviteCode"/> property.
        /// </summary>
        public const string InviteCodePropertyName = "InviteCode";

        string _inviteCode;

        /// <summary>
        /// The invite code, upper-cased and restricted to valid characters.
        /// </summary>
        public string InviteCode {
            get {
                return _inviteCode;
            }
            set {
                // Invalid characters are dropped and the rest are upper-cased, so "ab-12 c3"
                // becomes "AB12C3". A null value is kept as null.
                if (value != null) {
                    value = new string((
                            from c in value
                            where IsValidInviteCodeChar(c)
                            select char.ToUpperInvariant(c)
                        ).ToArray()
                    );
                }

                // The comparison runs after cleaning, so input that cleans to the current value
                // raises nothing.
                if (_inviteCode != value) {
                    _inviteCode = value;

                    RaisePropertyChanged(InviteCodePropertyName);

                    UpdateIsInviteCodeComplete();
                }
            }
        }
        #endregion

        #region IsInviteCodeComplete

        /// <summary>
        /// The name/key of the <see cref="IsInviteCodeComplete"/> property.
        /// </summary>
        public const string IsInviteCodeCompletePropertyName = "IsInviteCodeComplete";

        bool _isInviteCodeComplete;

        /// <summary>
        /// Indicates whether <see cref="InviteCode"/> is valid.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if valid, otherwise <see langword="false"/>.
        /// </value>
        public bool IsInviteCodeComplete {
            get {
                return _isInviteCodeComplete;
            }
            private set {
                if (_isInviteCodeComplete != value) {
                    _isInviteCodeComplete = value;

                    RaisePropertyChanged(IsInviteCodeCompletePropertyName);
                }
            }
        }
        #endregion

        /// <summary>
        /// The required length of an invite code.
        /// </summary>
        public int InviteCodeLength => 6;

        void UpdateIsInviteCodeComplete() {
            var code = InviteCode;
            // Complete means exactly six letters or digits; longer input is kept but does not
            // count as complete.
            IsInviteCodeComplete = 
                code != null 
                && (code.Length == InviteCodeLength)
                && code.All(c => IsValidInviteCodeChar(c))
                ;
        }

        bool IsValidInviteCodeChar(char c) {
            // char.IsLetterOrDigit accepts Unicode letters and digits, not just ASCII.
            return char.IsLetterOrDigit(c);
        }

        void RaisePropertyChanged(string propertyName) {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
            PropertyChanged?.Invoke(this, e);
        }
        #endregion
    }
}
