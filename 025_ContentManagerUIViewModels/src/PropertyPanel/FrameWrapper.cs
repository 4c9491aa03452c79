/*
 * Pairs a frame type with the name shown for it in the frame choice list.
 */
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    public class FrameWrapper
    {
        public string DisplayName { get; set; }

        public FieldFrameType FrameType { get; set; }

        public FrameWrapper(FieldFrameType type, string name)
        {
            FrameType = type;
            DisplayName = name;
        }
    }
}
