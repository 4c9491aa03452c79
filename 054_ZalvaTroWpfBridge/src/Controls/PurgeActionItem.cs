/*
 * Wraps a PurgeAction enum value for display in a list, giving each action a user-facing sentence
 * through Name and ToString. Equality and hashing follow the wrapped value, so two items for the
 * same action match, for example when a selector looks up the current choice.
 */
using System;
using ContentManager.DataModel;

namespace ZalvaTro.WpfBridge.Controls
{
    public class PurgeActionItem
    {
        readonly PurgeAction _purgeAction;
        public PurgeActionItem(PurgeAction purgeAction) { _purgeAction = purgeAction; }

        public PurgeAction PurgeAction { get { return _purgeAction; } }

        public override bool Equals(object obj)
        {
            var pai = obj as PurgeActionItem;
            return pai != null && PurgeAction == pai.PurgeAction;
        }

        public string Name { get { return PurgeActionToString(_purgeAction); } }

        public override int GetHashCode()
        {
            return _purgeAction.GetHashCode();
        }

        public override string ToString() { return Name; }

        /// <summary>
        /// Any value outside the three handled cases throws ArgumentException, and so do Name and
        /// ToString for an item holding such a value.
        /// </summary>
        public static string PurgeActionToString(ContentManager.DataModel.PurgeAction p) {
            switch(p)
            {
                case ContentManager.DataModel.PurgeAction.DeletePermanently:
                    return "Permanently delete files from disk";
                case ContentManager.DataModel.PurgeAction.MoveToRecycleBin:
                    return "Move files to the Recycle Bin";
                case ContentManager.DataModel.PurgeAction.MoveToFolder:
                    return "Move files to this folder:";
                default:
                    throw new System.ArgumentException("Unknown PurgeAction type: " + p.ToString());
            }
        }
    }
}
