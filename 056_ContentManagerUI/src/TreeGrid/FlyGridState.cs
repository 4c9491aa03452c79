/*
 * Saves and restores the expand/collapse state of a whole FlyGrid by walking every node
 * depth-first. Saving keeps only expanded nodes, keyed by FlyGridNodeState.FullNodeName. Restoring
 * recomputes that key for each current node and applies a match if one is found. The state
 * therefore carries over to a rebuilt grid whose nodes have the same values.
 */
using ContentManager.Util;

using NineRays.Windows.Forms.Data;
using NineRays.Windows.Forms.Grids;

using System;

namespace ContentManager.UI.TreeGrid
{
    [Serializable]
    public class FlyGridState
    {
        /// <summary>
        /// Two nodes with the same value path produce the same key, and the one visited later
        /// overwrites the earlier entry.
        /// </summary>
        private SerializableDictionary<string, FlyGridNodeState> _nodeStates = new SerializableDictionary<string, FlyGridNodeState>();

        public SerializableDictionary<string, FlyGridNodeState> NodeStates
        {
            get
            {
                return _nodeStates;
            }
            set
            {
                _nodeStates = value;
            }
        }

        public FlyGridState()
        {
        }

        public FlyGridState(NineRays.Windows.Forms.FlyGrid grid)
        {
            foreach (NodeBase node in grid.Rows.Items)
            {
                SaveNode(node);
            }
        }

        private void SaveNode(NodeBase node)
        {
            if (node != null)
            {
                FlyGridNodeState fgns = new FlyGridNodeState(node);
                if (!fgns.IsDefault)
                {
                    _nodeStates[fgns.FullName] = fgns;
                }

                // Children are visited even when the node is collapsed, so expanded descendants
                // under a collapsed parent are saved too.
                if (node.Items.Count > 0)
                {
                    foreach (NodeBase child in node.Items)
                    {
                        SaveNode(child);
                    }
                }
            }
        }

        private FlyGridNodeState FindNodeState(NodeBase node)
        {
            string name = FlyGridNodeState.FullNodeName(node);
            _nodeStates.TryGetValue(name, out FlyGridNodeState state);
            return state;
        }

        public void Restore(NineRays.Windows.Forms.FlyGrid grid)
        {
            foreach (NodeBase node in grid.Rows.Items)
            {
                RestoreNode(node);
            }
        }

        private void RestoreNode(NodeBase node)
        {
            if (node != null)
            {
                FlyGridNodeState fgns = FindNodeState(node);
                // Nodes with no saved entry keep whatever expansion they currently have;
                // descendants are still restored.
                if (fgns != null)
                {
                    fgns.Restore(node);
                }
                if (node.Items.Count > 0)
                {
                    foreach (NodeBase child in node.Items)
                    {
                        RestoreNode(child);
                    }
                }
            }
        }
    }
}
