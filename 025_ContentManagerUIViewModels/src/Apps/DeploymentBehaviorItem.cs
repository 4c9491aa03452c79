/*
 * Pairs each DeploymentBehavior value with a label for selection lists. Items compare and hash by
 * value alone, so an item from one All() call equals the matching item from another call.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.Apps
{
    public class DeploymentBehaviorItem
    {
        public DeploymentBehaviorItem(DeploymentBehavior value, string display)
        {
            Value = value;
            Display = display;
        }

        public DeploymentBehavior Value { get; }

        public string Display { get; }


        /// <summary>
        /// Lets controls that render items through ToString show the label.
        /// </summary>
        public override string ToString()
        {
            return Display;
        }

        public override bool Equals(object obj)
        {
            var cast = obj as DeploymentBehaviorItem;
            // The label is ignored here: two items with the same Value but different Display are
            // equal.
            return (cast != null) && (Value == cast.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }


        /// <summary>
        /// Builds a new array of four items on each call, so a caller can change its copy without
        /// affecting others.
        /// </summary>
        static public DeploymentBehaviorItem[] All()
        {
            return new[]
            {
                new DeploymentBehaviorItem(DeploymentBehavior.None, "None"),
                new DeploymentBehaviorItem(DeploymentBehavior.CopyToPlayer, "Copy to Player"),
                new DeploymentBehaviorItem(DeploymentBehavior.PullFromDownloadLocation, "Player downloads"),
                new DeploymentBehaviorItem(DeploymentBehavior.PlayFromPath, "Play from location"),
            };
        }
    }
}
