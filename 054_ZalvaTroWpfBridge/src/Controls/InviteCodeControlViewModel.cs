/*
 * Holds an invite code as six separately bound parts. Each part is reduced to uppercase letters
 * and digits and cut to its maximum length, and the class tracks whether every part is exactly
 * full. The per-part setters go through SetKeyPart, which changes a single part. Key and SetKey
 * instead spread a whole pasted string across the parts, starting at a given part and position,
 * and clear every part after the last one filled. Both paths end in CheckValidity, which keeps
 * IsValid current. Index-aligned arrays hold the parts, their maximum lengths and the property
 * names used for change notification.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;

namespace ZalvaTro.WpfBridge.Controls
{
    public class InviteCodeControlViewModel : ViewModelBase
    {
        #region constants

        public const string IsValidPropertyName = "IsValid";

        public const string KeyPart1MaxLengthPropertyName = "KeyPart1MaxLength";
        public const string KeyPart2MaxLengthPropertyName = "KeyPart2MaxLength";
        public const string KeyPart3MaxLengthPropertyName = "KeyPart3MaxLength";
        public const string KeyPart4MaxLengthPropertyName = "KeyPart4MaxLength";
        public const string KeyPart5MaxLengthPropertyName = "KeyPart5MaxLength";
        public const string KeyPart6MaxLengthPropertyName = "KeyPart6MaxLength";

        public const string KeyPart1PropertyName = "KeyPart1";
        public const string KeyPart2PropertyName = "KeyPart2";
        public const string KeyPart3PropertyName = "KeyPart3";
        public const string KeyPart4PropertyName = "KeyPart4";
        public const string KeyPart5PropertyName = "KeyPart5";
        public const string KeyPart6PropertyName = "KeyPart6";
        #endregion

        #region variables

        private bool _isValid = false;

        /// <summary>
        /// Maximum length of each part, index-aligned with _keyParts and both name arrays. All six
        /// are 1, so a complete code is six characters.
        /// </summary>
        private readonly int[] _keyPartMaxLengths = new int[] { 1, 1, 1, 1, 1, 1 };
        private readonly string[] _keyPartMaxLengthPropertyNames = new string[] {
            KeyPart1MaxLengthPropertyName, KeyPart2MaxLengthPropertyName, KeyPart3MaxLengthPropertyName,
            KeyPart4MaxLengthPropertyName, KeyPart5MaxLengthPropertyName, KeyPart6MaxLengthPropertyName };

        /// <summary>
        /// Parts start as empty strings, not null, so Length, Substring and comparisons in the
        /// setters work from the first call.
        /// </summary>
        private readonly string[] _keyParts = new string[] { "", "", "", "", "", "" };
        private readonly string[] _keyPartPropertyNames = new string[] {
            KeyPart1PropertyName, KeyPart2PropertyName, KeyPart3PropertyName,
            KeyPart4PropertyName, KeyPart5PropertyName, KeyPart6PropertyName };

        #endregion

        #region initialization

        public InviteCodeControlViewModel()
        {
            // Routes through SetKey, which clears every part, raises a change for each part and
            // runs CheckValidity. IsValid is already false here, so no IsValid notification
            // follows.
            this.Key = string.Empty;
        }

        #endregion

        #region key

        /// <summary>
        /// IsValid
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            private set
            {
                // Guarded so listeners hear only real flips, not every recheck after a keystroke.
                if (_isValid != value)
                {
                    _isValid = value;
                    RaisePropertyChanged(IsValidPropertyName);
                }
            }
        }

        private void CheckValidity()
        {
            bool isValid = true;

            // A part counts only when its length equals its maximum exactly, and the setters never
            // exceed the maximum, so this means every part is full. With all maxima 1, the parts
            // A, B, C, D, E, F are valid, while any empty part makes the whole key invalid.
            for (int i = 0; i < _keyParts.Length; i++)
            {
                if (_keyParts[i].Length != _keyPartMaxLengths[i])
                {
                    isValid = false;
                    break;
                }
            }

            this.IsValid = isValid;
        }

        /// <summary>
        /// KeyPartMaxLength
        /// </summary>
        public int KeyPartMaxLength(int index)
        {
            // The index runs from 0 to 5, for this method and the other index-based accessors; any
            // other value throws IndexOutOfRangeException from the array access.
            return _keyPartMaxLengths[index];
        }

        public string KeyPartMaxLengthPropertyName(int index)
        {
            return _keyPartMaxLengthPropertyNames[index];
        }

        /// <summary>
        /// KeyPart1MaxLength
        /// </summary>
        public int KeyPart1MaxLength
        {
            get { return _keyPartMaxLengths[0]; }
        }

        /// <summary>
        /// KeyPart2MaxLength
        /// </summary>
        public int KeyPart2MaxLength
        {
            get { return _keyPartMaxLengths[1]; }
        }

        /// <summary>
        /// KeyPart3MaxLength
        /// </summary>
        public int KeyPart3MaxLength
        {
            get { return _keyPartMaxLengths[2]; }
        }

        /// <summary>
        /// KeyPart4MaxLength
        /// </summary>
        public int KeyPart4MaxLength
        {
            get { return _keyPartMaxLengths[3]; }
        }

        /// <summary>
        /// KeyPart5MaxLength
        /// </summary>
        public int KeyPart5MaxLength
        {
            get { return _keyPartMaxLengths[4]; }
        }

        /// <summary>
        /// KeyPart6MaxLength
        /// </summary>
        public int KeyPart6MaxLength
        {
            get { return _keyPartMaxLengths[5]; }
        }

        public string KeyPartPropertyName(int index)
        {
            return _keyPartPropertyNames[index];
        }

        private void SetKeyPart(string value, int index)
        {
            // Null or whitespace-only input becomes empty, which clears the part.
            if (string.IsNullOrWhiteSpace(value))
                value = string.Empty;

            // Scrubbing comes before truncation so that separators do not use up the allowed
            // length. For example, "-7x" scrubs to "7X" and, with a maximum of 1, is cut to "7".
            value = ScrubKey(value);

            int maxLength = _keyPartMaxLengths[index];
            if (value.Length > maxLength)
                value = value.Substring(0, maxLength);

            // Only an actual change raises the part's notification and rechecks validity, so
            // assigning the same value does nothing.
            if (_keyParts[index] != value)
            {
                _keyParts[index] = value;
                RaisePropertyChanged(_keyPartPropertyNames[index]);
                CheckValidity();
            }
        }

        /// <summary>
        /// KeyPart1
        /// </summary>
        public string KeyPart1
        {
            get { return _keyParts[0]; }
            set { SetKeyPart(value, 0); }
        }

        /// <summary>
        /// KeyPart2
        /// </summary>
        public string KeyPart2
        {
            get { return _keyParts[1]; }
            set { SetKeyPart(value, 1); }
        }

        /// <summary>
        /// KeyPart3
        /// </summary>
        public string KeyPart3
        {
            get { return _keyParts[2]; }
            set { SetKeyPart(value, 2); }
        }

        /// <summary>
        /// KeyPart4
        /// </summary>
        public string KeyPart4
        {
            get { return _keyParts[3]; }
            set { SetKeyPart(value, 3); }
        }

        /// <summary>
        /// KeyPart5
        /// </summary>
        public string KeyPart5
        {
            get { return _keyParts[4]; }
            set { SetKeyPart(value, 4); }
        }

        /// <summary>
        /// KeyPart6
        /// </summary>
        public string KeyPart6
        {
            get { return _keyParts[5]; }
            set { SetKeyPart(value, 5); }
        }

        /// <summary>
        /// Key
        /// </summary>
        public string Key
        {
            get
            {
                // Concatenates the parts in order with no separator; when every part is empty the
                // result is the empty string.
                if (!_keyParts.All(k => string.IsNullOrEmpty(k)))
                    return string.Join(string.Empty, _keyParts);
                else
                    return string.Empty;
            }
            set
            {
                // Writing the whole key starts at the first part, position 0, so every existing
                // part is replaced or cleared.
                this.SetKey(value, 0, 0);
            }
        }

        /// <summary>
        /// Keeps only characters for which char.IsLetterOrDigit holds, including non-ASCII letters
        /// and digits, and upper-cases them using the current culture. Null becomes empty. For
        /// example, "ab-1 2" gives "AB12".
        /// </summary>
        private static string ScrubKey(string value)
        {
            if (value == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c))
                    sb.Append(char.ToUpper(c));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the scrubbed text into the parts, starting at part index and character pos. pos
        /// must not exceed the current length of that part or its maximum length, because the first
        /// pos characters are kept as a prefix and the rest of the part is filled.
        /// </summary>
        public void SetKey(string text, int index, int pos)
        {
            text = ScrubKey(text);
            int remainingLength = text.Length;
            int readPos = 0;

            while ((remainingLength > 0)
                && (index < _keyParts.Length))
            {
                // Fills the rest of the current part, or less if the text runs out. Characters of
                // the starting part after pos are dropped, not shifted. Example with maxima 1,
                // index 2, pos 0 and text "x9z": parts 2, 3 and 4 become "X", "9" and "Z", and the
                // loop stops with index 5.
                int charsForThisPart = Math.Min(_keyPartMaxLengths[index] - pos, remainingLength);

                _keyParts[index] = _keyParts[index].Substring(0, pos)
                    + text.Substring(readPos, charsForThisPart);

                remainingLength -= charsForThisPart;
                pos = 0; // all following parts start from the beginning
                readPos += charsForThisPart;
                index++;
            }

            // Every part after the last one written is cleared, even if the text was shorter than
            // the space left, while parts before index stay untouched. In the example above, part
            // 5 becomes empty. Text left over once all six parts are full is discarded.
            while (index < _keyParts.Length)
            {
                _keyParts[index] = string.Empty;
                index++;
            }

            // All six names are raised whichever parts changed, since the write can touch any of
            // them.
            foreach (string propertyName in _keyPartPropertyNames)
            {
                RaisePropertyChanged(propertyName);
            }

            CheckValidity();
        }

        #endregion

    }
}
