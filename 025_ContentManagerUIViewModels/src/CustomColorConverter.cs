/*
 * Color converter reporting no standard values, so editors show no predefined color list.
 */
using System.ComponentModel;
using System.Drawing;

namespace ContentManager.UI.ViewModels
{
    public class CustomColorConverter : ColorConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return false;
        }
    }
}
