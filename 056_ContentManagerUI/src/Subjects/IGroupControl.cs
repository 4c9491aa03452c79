/*
 * Lets a control be updated with a security Group.
 */
using ContentManager.DataModel.Security;

namespace ContentManager.UI.Subjects
{
    public interface IGroupControl
    {
        void UpdateGroup(Group group);
    }
}
