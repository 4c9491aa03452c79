/*
 * Describes one row of a tree grid: its value, its display state such as expansion, selection,
 * highlight and images, its place among parent and siblings, its child items and its owning
 * ITreeGrid. Nodes also offer navigation, expansion and removal helpers.
 */
using System.Collections;
using System.Collections.Generic;

namespace ContentManager.UI.TreeGrid
{
    public interface ITreeGridNode
    {
        #region Helper Properties

        object Value { get; set; }
        bool Highlighted { get; set; }
        bool Expanded { get; set; }
        bool Selected { get; set; }
        int ImageIndex { get; set; }
        int SelectedImageIndex { get; set; }

        ITreeGridNode Parent { get; }
        int Index { get; }
        bool HasChildren { get; }
        bool IsRoot { get; }
        string TreeGridName { get; }
        /// <summary>
        /// Children are exposed both as an untyped IList and as typed nodes.
        /// </summary>
        IList Items { get; }
        IEnumerable<ITreeGridNode> TypedItems { get; }

        #endregion

        #region Helper Methods

        void ExpandAll();
        void Remove();
        void EnsureVisible();
        ITreeGridNode GetNextSibling();
        ITreeGridNode GetPrevSibling();
        ITreeGridNode GetParent();
        void AddToList(IList nodes);
        void Invalidate();

        #endregion

        ITreeGrid TreeGrid { get; }
    }
}
