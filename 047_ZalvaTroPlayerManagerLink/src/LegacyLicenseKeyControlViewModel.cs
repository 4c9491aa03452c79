/*
 * Edits a legacy license key split into six boxes, five of five characters and a last one of one
 * character, and reports whether every box is full. Each box setter scrubs its input to upper-case
 * letters and digits, cuts it to that box's length and re-checks validity. SetKey instead spreads
 * pasted text across boxes from a given box and position, clearing every box after the text ends.
 * A full Key is 31 characters, such as "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z".
 */
using System;

using GalaSoft.MvvmLight;
using System.Linq;
using System.Text;

namespace ZalvaTro.PlayerManagerLink
{
    public class LegacyLicenseKeyControlViewModel : ViewModelBase
    {
        public LegacyLicenseKeyControlViewModel()
        {
            // Goes through SetKey with empty text, which clears all parts and runs CheckValidity,
            // leaving IsValid false.
            this.Key = string.Empty;
        }

        public const string IsValidPropertyName = nameof(IsValid);
        private bool _isValid;

        public virtual bool IsValid
        {
            get => _isValid;
            private set
            {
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

            // Valid only when every part has exactly its box length; one short part, such as a
            // four-character third part, makes the whole key invalid.
            for (int i = 0; i < _keyParts.Length; ++i)
            {
                if (_keyParts[i].Length != _keyPartMaxLengths[i])
                {
                    isValid = false;
                    break;
                }
            }

            IsValid = isValid;
        }

        /// <summary>
        /// These per-box lengths share their index with _keyParts, _keyPartPropertyNames and
        /// _keyPartMaxLengthPropertyNames, so all four arrays must keep the same order and count.
        /// </summary>
        private readonly int[] _keyPartMaxLengths = {
            5,
            5,
            5,
            5,
            5,
            1
        };

        private readonly string[] _keyPartMaxLengthPropertyNames = {
            KeyPart1MaxLengthPropertyName,
            KeyPart2MaxLengthPropertyName,
            KeyPart3MaxLengthPropertyName,
            KeyPart4MaxLengthPropertyName,
            KeyPart5MaxLengthPropertyName,
            KeyPart6MaxLengthPropertyName,
        };

        private readonly string[] _keyParts =
        {
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
        };

        private readonly string[] _keyPartPropertyNames = {
            KeyPart1PropertyName,
            KeyPart2PropertyName,
            KeyPart3PropertyName,
            KeyPart4PropertyName,
            KeyPart5PropertyName,
            KeyPart6PropertyName,
        };

        public int KeyPartMaxLength(int index) => _keyPartMaxLengths[index];

        public string KeyPartMaxLengthPropertyName(int index) => _keyPartMaxLengthPropertyNames[index];

        #region Properties
        /// <summary>
        /// The <see cref="KeyPart1MaxLength" /> property's name.
        /// </summary>
        public const string KeyPart1MaxLengthPropertyName = nameof(KeyPart1MaxLength);

        public int KeyPart1MaxLength => _keyPartMaxLengths[0];

        /// <summary>
        /// The <see cref="KeyPart2MaxLength" /> property's name.
        /// </summary>
        public const string KeyPart2MaxLengthPropertyName = nameof(KeyPart2MaxLength);

        public int KeyPart2MaxLength => _keyPartMaxLengths[1];

        /// <summary>
        /// The <see cref="KeyPart3MaxLength" /> property's name.
        /// </summary>
        public const string KeyPart3MaxLengthPropertyName = nameof(KeyPart3MaxLength);

        public int KeyPart3MaxLength => _keyPartMaxLengths[2];

        /// <summary>
        /// The <see cref="KeyPart4MaxLength" /> property's name.
        /// </summary>
        public const string KeyPart4MaxLengthPropertyName = nameof(KeyPart4MaxLength);

        public int KeyPart4MaxLength => _keyPartMaxLengths[3];

        /// <summary>
        /// The <see cref="KeyPart5MaxLength" /> property's name.
        /// </summary>
        public const string KeyPart5MaxLengthPropertyName = nameof(KeyPart5MaxLength);

        public int KeyPart5MaxLength => _keyPartMaxLengths[4];

        /// <summary>
        /// The <see cref="KeyPart6MaxLength" /> property's name.
        /// </summary>
        public const string KeyPart6MaxLengthPropertyName = nameof(KeyPart6MaxLength);

        public int KeyPart6MaxLength => _keyPartMaxLengths[5];

        /// <summary>
        /// The <see cref="KeyPart1" /> property's name.
        /// </summary>
        public const string KeyPart1PropertyName = nameof(KeyPart1);

        /// <summary>
        /// The <see cref="KeyPart2" /> property's name.
        /// </summary>
        public const string KeyPart2PropertyName = nameof(KeyPart2);

        /// <summary>
        /// The <see cref="KeyPart3" /> property's name.
        /// </summary>
        public const string KeyPart3PropertyName = nameof(KeyPart3);

        /// <summary>
        /// The <see cref="KeyPart4" /> property's name.
        /// </summary>
        public const string KeyPart4PropertyName = nameof(KeyPart4);

        /// <summary>
        /// The <see cref="KeyPart5" /> property's name.
        /// </summary>
        public const string KeyPart5PropertyName = nameof(KeyPart5);

        /// <summary>
        /// The <see cref="KeyPart6" /> property's name.
        /// </summary>
        public const string KeyPart6PropertyName = nameof(KeyPart6);

        public string KeyPartPropertyName(int index) => _keyPartPropertyNames[index];

        /// <summary>
        /// Null or whitespace becomes empty, then the value is scrubbed and cut to the box length,
        /// so "ab-cdefg" in box 0 becomes "ABCDE". The change event and validity check run only
        /// when the stored part changes.
        /// </summary>
        private void SetKeyPart(string value, int index)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                value = string.Empty;
            }

            value = ScrubKey(value);
            var maxLength = _keyPartMaxLengths[index];
            if (value.Length > maxLength)
            {
                value = value.Substring(0, maxLength);
            }
            if (_keyParts[index] == value)
                return;

            _keyParts[index] = value;
            RaisePropertyChanged(_keyPartPropertyNames[index]);
            this.CheckValidity();
        }

        public string KeyPart1
        {
            get => _keyParts[0];
            set => this.SetKeyPart(value, 0);
        }

        public string KeyPart2
        {
            get => _keyParts[1];
            set => this.SetKeyPart(value, 1);
        }

        public string KeyPart3
        {
            get => _keyParts[2];
            set => this.SetKeyPart(value, 2);
        }

        public string KeyPart4
        {
            get => _keyParts[3];
            set => this.SetKeyPart(value, 3);
        }

        public string KeyPart5
        {
            get => _keyParts[4];
            set => this.SetKeyPart(value, 4);
        }

        public string KeyPart6
        {
            get => _keyParts[5];
            set => this.SetKeyPart(value, 5);
        }

        /// <summary>
        /// Returns empty when every part is empty; otherwise it joins all six parts even if some
        /// are empty, so a key with only the first box filled reads "ABCDE-----".
        /// </summary>
        public string Key
        {
            get
            {
                if (_keyParts.All(k => string.IsNullOrEmpty(k)))
                    return string.Empty;
                else
                    return string.Join("-", _keyParts);
            }
            // Starting at box 0, position 0 means any assignment replaces the whole key:
            // "abcde-fghij" fills boxes 0 and 1 and clears boxes 2 to 5.
            set => this.SetKey(value, 0, 0);
        }

        /// <summary>
        /// Keeps only letters and digits, upper-cased with the current culture; null becomes empty.
        /// </summary>
        private static string ScrubKey(string value)
        {
            if (value == null)
                return string.Empty;

            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(char.ToUpper(c));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// index is the box where new text starts and pos the position inside it; text already in
        /// that box before pos is kept, and everything after it is replaced.
        /// </summary>
        public void SetKey(string text, int index, int pos)
        {
            // Scrub the key to make sure it's all upper case and composed of only letters and digits.
            text = ScrubKey(text);

            // Consume enough of the incoming value to fill through the remainder of the key.
            int remaining = text.Length;
            int textOffset = 0;
            while (remaining > 0 && index < _keyParts.Length)
            {
                // Example: index 1, pos 3, box 1 holding "FGHIJ", text "xyz12": howMuch is
                // min(5-3, 5) = 2, so box 1 becomes "FGHXY"; pos then resets to 0 and box 2 gets
                // "Z12". Text beyond the last box is dropped once index reaches 6.
                int howMuch = Math.Min(_keyPartMaxLengths[index] - pos, remaining);
                _keyParts[index] = _keyParts[index].Substring(0, pos) + text.Substring(textOffset, howMuch);
                remaining -= howMuch;
                pos = 0;
                textOffset += howMuch;
                ++index;
            }

            // Every box after the last one written is cleared, so a short paste shortens the key
            // instead of leaving old characters behind.
            while (index < _keyParts.Length)
            {
                _keyParts[index] = string.Empty;
                ++index;
            }

            // Raises a change for all six parts, since the loops above may have rewritten any of
            // them.
            foreach (var p in _keyPartPropertyNames)
            {
                RaisePropertyChanged(p);
            }
            this.CheckValidity();
        }
        #endregion Properties
    }
}
