/*
 * Maps a group toggle type to its display label and to the nullable toggle value that groups
 * store.
 */
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
    public class ParameterGroupTypeViewModel
    {
        public ParameterGroupTypeViewModel(ParameterGroupType type, string description)
        {
            GroupType = type;
            Description = description;
        }

        public ParameterGroupType GroupType { get; }

        public string Description { get; }

        /// <summary>
        /// ToggleOn gives true, ToggleOff gives false, and any other type gives null.
        /// </summary>
        public bool? Value
        {
            get
            {
                switch (GroupType)
                {
                    case ParameterGroupType.ToggleOn:
                        return true;

                    case ParameterGroupType.ToggleOff:
                        return false;

                    default:
                        return null;
                }
            }
        }
    }
}
