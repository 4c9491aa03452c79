/*
 * Holds the height of a group-by band, and provides a view model that switches grouping on and off
 * and edits that height as text. The view model works directly on PropertyObject and pushes each
 * change to the source.
 */
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.PropertyPanel
	{
    public class GroupByBandInfo
    {
        private int _height;

        public int Height
        {
            get => _height;

            // Every assignment passes through MathUtil.Clamp with bounds 0 and 1 << 16 (65536).
            set => _height = MathUtil.Clamp(value, 0, 1 << 16);
        }

        /// <summary>
        /// Two band infos are equal only when their heights match, and any other object or null is
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            GroupByBandInfo other = obj as GroupByBandInfo;
	        return other != null && (Height == other.Height);
        }
        
        public override int GetHashCode() // overridden to calm warning
        {
	        return Height.GetHashCode();
        }
        
		public override string ToString()
        {
            return "Height: " + Height;
        }
    }
    
    public class GroupByBandViewModel : BasePropertyViewModel
    {
        /// <summary>
        /// No aggregator is used. The view model reads and writes PropertyObject itself.
        /// </summary>
        protected override IPropertyAggregator CreateNewAggregator()
        {
            return null;
        }

        #region Editable Properties

        private bool _groupingChecked = false;
        public bool GroupingChecked
        {
            get {
                return _groupingChecked;
            }

            // The setter never writes the field directly. Turning grouping on pushes a new band
            // info and reads the source back. Turning it off clears the object, resets the check
            // and text, and then pushes.
            set
            {
                if (value)
                {
                    PropertyObject = new GroupByBandInfo();
                    PushToSource();
                    UpdateFromSource();
                }
                else
                {
                    PropertyObject = null;
                    UpdateCheckAndText();
                    PushToSource();
                }
            }
        }

        private string _leftText;
        public string LeftText
        {
            get {
                return _leftText;
            }

            // Text that fails TestIntValue for the range 0 to 1,000,000,000 is ignored, and the
            // field stays unchanged. When no band info exists yet, valid text creates one, which
            // turns grouping on once the view updates.
            set
            {
                // Verify a valid integer
                if (TestIntValue(value, 0, 1000000000, out string sVal, out int nVal))
                {
                    SetProperty(ref _leftText, sVal);
                    if (PropertyObject is GroupByBandInfo info)
                    {
                        info.Height = nVal;
                    }
                    else
                    {
                        PropertyObject = new GroupByBandInfo
                        {
                            Height = nVal
                        };
                    }
                    PushToSource();
                }
            }
        }

        #endregion

        protected override void UpdateView()
        {
            UpdateCheckAndText();
            base.UpdateView();
        }

        /// <summary>
        /// Shows grouping as checked, with the height as text, only when PropertyObject is a band
        /// info. Otherwise the box is unchecked and the text is empty.
        /// </summary>
        private void UpdateCheckAndText()
        {
            if (PropertyObject is GroupByBandInfo info)
            {
                SetProperty(ref _groupingChecked, true);
                SetProperty(ref _leftText, info.Height.ToString());
            }
            else
            {
                SetProperty(ref _groupingChecked, false);
                SetProperty(ref _leftText, "");
            }
        }
    }
}
