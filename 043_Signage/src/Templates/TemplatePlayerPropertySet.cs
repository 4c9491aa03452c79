/*
 * Holds the template's runtime width and height. Each starts from the scheduled template's typed
 * variable named Width or Height or, when that lookup fails, from the template's own size. Every
 * seed is stored twice, as the mutable current value and as a read-only original, so ClearWidth
 * and ClearHeight can restore it. The setters raise PropertyChanged with the property's name only
 * when the value actually changes.
 */
using ContentManager.DataModel;
using System.ComponentModel;

namespace Signage.Templates
{
    public class TemplatePlayerPropertySet : INotifyPropertyChanged
    {
        
        public const string WidthPropertyName = "Width";
        private double _width;
        
        public const string HeightPropertyName = "Height";
        private double _height;

        public TemplatePlayerPropertySet(ScheduledFormatTemplate scheduledTemplate)
        {
            ReadPropertiesFromVariables(scheduledTemplate);
        }

        private void ReadPropertiesFromVariables(ScheduledFormatTemplate scheduledTemplate)
        {
            double doubleValue;

            // Example: with no Width variable and a template 1920 wide, both Width and
            // OriginalWidth become 1920. No handler can be attached yet inside the constructor, so
            // this assignment raises nothing.
            Width = OriginalWidth =
                scheduledTemplate.TryGetTypedVariable(WidthPropertyName, false, out doubleValue)
                    ? doubleValue
                    : scheduledTemplate.Template.Width;
            Height = OriginalHeight =
                scheduledTemplate.TryGetTypedVariable(HeightPropertyName, false, out doubleValue)
                    ? doubleValue
                    : scheduledTemplate.Template.Height;
        }

        public double OriginalWidth { get; private set; }

        public double Width
        {
            get { return _width; }
            set
            {
                // Exact double comparison; setting the same value again raises no event.
                if (_width != value)
                {
                    _width = value;
                    RaisePropertyChanged(WidthPropertyName);
                }
            }
        }

        public void ClearWidth()
        {
            // Goes through the setter, so an event fires only if the width had been changed.
            Width = OriginalWidth;
        }

        public double OriginalHeight { get; private set; }

        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    RaisePropertyChanged(HeightPropertyName);
                }
            }
        }

        public void ClearHeight()
        {
            // Same as ClearWidth: an event fires only if the height differed from its original.
            Height = OriginalHeight;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // Skips allocating event args, and skips calling any override of OnPropertyChanged,
            // when nobody is listening.
            if (PropertyChanged != null)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
