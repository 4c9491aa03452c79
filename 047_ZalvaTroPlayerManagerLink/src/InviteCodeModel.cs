/*
 * Holds a user-typed invite code, normalizing each assignment to upper-case letters and digits and
 * tracking whether it has reached the six-character complete length. Setting InviteCode raises a
 * change for the code first and then, through UpdateIsInviteCodeComplete, a change for
 * IsInviteCodeComplete only when that flag actually flips.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace ZalvaTro.PlayerManagerLink
{
    public class InviteCodeModel : INotifyPropertyChanged
    {
        public const string InviteCodePropertyName = nameof(InviteCode);
        private string _inviteCode;

        public const string IsInviteCodeCompletePropertyName = nameof(IsInviteCodeComplete);
        private bool _isInviteCodeComplete;

        #region Properties
        /// <summary>
        /// Gets the length of a complete invite code.
        /// </summary>
        public int InviteCodeLength => 6;

        public string InviteCode
        {
            get => _inviteCode;
            set
            {
                if (value != null)
                {
                    // Drops every character that is not a letter or digit and upper-cases the
                    // rest, so "ab-12 c3" becomes "AB12C3"; a null value skips this and is stored
                    // as null.
                    value =
                        new string(
                        value
                        .Where(c => IsValidInviteCodeChar(c))
                        .Select(c => char.ToUpperInvariant(c))
                        .ToArray());
                }

                // The comparison runs after normalization, so typing only a separator into an
                // unchanged code raises no event.
                if (_inviteCode == value)
                    return;

                _inviteCode = value;
                RaisePropertyChanged(InviteCodePropertyName);
                this.UpdateIsInviteCodeComplete();
            }
        }

        private void UpdateIsInviteCodeComplete()
        {
            string inviteCode = InviteCode;
            // Complete means non-null with exactly InviteCodeLength characters: "AB12C3" is
            // complete, while "AB12C" is not.
            IsInviteCodeComplete
                = inviteCode != null
                && inviteCode.Length == InviteCodeLength
                && inviteCode.All(c => IsValidInviteCodeChar(c));
        }

        private bool IsValidInviteCodeChar(char c)
        {
            return char.IsLetterOrDigit(c);
        }

        /// <summary>
        /// Gets the IsInviteCodeComplete property.
        /// </summary>
        public bool IsInviteCodeComplete
        {
            get => _isInviteCodeComplete;
            private set
            {
                if (_isInviteCodeComplete == value)
                    return;
                _isInviteCodeComplete = value;
                RaisePropertyChanged(IsInviteCodeCompletePropertyName);
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion Properties

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
            => PropertyChanged?.Invoke(this, e);
    }
}
