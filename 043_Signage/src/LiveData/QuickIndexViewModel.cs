/*
 * Maps a ratio onto 27 bins labelled '0' followed by A to Z and exposes the chosen label as Text.
 * Because Text is derived from Ratio, a change to Ratio raises change notifications for both
 * properties.
 */
using System.ComponentModel;

namespace Signage.LiveData
{
    public class QuickIndexViewModel : INotifyPropertyChanged, System.ICloneable
    {
        public QuickIndexViewModel() : this(0f) { }

        public QuickIndexViewModel(float ratio)
        {
            Ratio = ratio;
        }

        public object Clone()
        {
            // The clone copies only the ratio; event subscribers are not carried over.
            return new QuickIndexViewModel(_ratio);
        }

        public const string RatioPropertyName = "Ratio";
        float _ratio;
        /// <summary>
        /// Gets or sets the bound value of the range slider. This property
        /// is from 0 and less than 1 (bound to a control's Ratio property).
        /// </summary>
        public float Ratio
        {
            get { return _ratio; }
            set
            {
                // Setting the same value raises no notifications.
                if (_ratio != value)
                {
                    _ratio = value;
                    InvokePropertyChanged(RatioPropertyName);
                    InvokePropertyChanged(TextPropertyName);
                }
            }
        }

        public static readonly char[] Bins = new char[]
        {
            '0',
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M',
            'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'
        };

        private int BinIndex
        {
            get
            {
                // Bound the last bin index to 26.
                int index = (int)(this.Ratio * Bins.Length);
                // The ratio is scaled by 27 and truncated: 0.5 gives 13 ('M'), and 1.0 gives 27,
                // which is clamped to 26 ('Z').
                if (index > Bins.Length - 1)
                {
                    index = Bins.Length - 1;
                }
                return index;
            }
        }

        public const string TextPropertyName = "Text";
        public string Text
        {
            get { return Bins[this.BinIndex].ToString(); }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        void InvokePropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
