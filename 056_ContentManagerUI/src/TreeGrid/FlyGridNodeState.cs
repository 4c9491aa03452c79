/*
 * Records whether one grid node is expanded, keyed by a string built from the values of the node
 * and its ancestors, so the record can be matched to an equivalent node after the grid is rebuilt.
 * FullNodeName joins the ancestor values with a separator and appends the node's own value. It
 * then passes the Unicode bytes through HashUtil.HMACMD5 and Text.HexString. Only Expanded is ever
 * restored.
 */
using ContentManager.UI.Forms;
using ContentManager.Util;

using ZalvaTro.Base;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ContentManager.UI.TreeGrid
{
    [Serializable]
    public class FlyGridNodeState
    {
        private const string NodeNameSeparator = "|";

        private string _fullName = string.Empty;
        private bool _expanded = false;
        private static readonly byte[] HashKey = new byte[1];

        /// <summary>
        /// Collapsed counts as default, and FlyGridState stores only non-default states.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return !Expanded;
            }
        }

        public string FullName
        {
            get
            {
                return _fullName;
            }
            set
            {
                _fullName = value;
            }
        }

        public bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                _expanded = value;
            }
        }

        public FlyGridNodeState()
        {

        }

        public FlyGridNodeState(NineRays.Windows.Forms.Data.NodeBase node)
        {
            FullName = FullNodeName(node);
            Expanded = node.Expanded;
        }

        private static string NodeValueToString(object value)
        {
            string result = string.Empty;

            if (value == null)
            {
                return result;
            }

            // Nested object arrays are unwrapped to their first element, so a value of {"Site", 5}
            // names the node "Site".
            while (value is object[] list)
            {
                value = list[0];
            }

            if (value is NameLevelValue nlvalue)
            {
                value = nlvalue.ToString();
            }

            result = (string)value;
            return result;
        }

        private static string NodePrefix(NineRays.Windows.Forms.Data.NodeBase node)
        {
            List<string> parts = new List<string>();
            // The loop starts at the node's parent, so the node itself is not part of the prefix;
            // ancestors with a null or empty value are left out.
            while (node != null)
            {
                node = node.Parent;
                if (node == null)
                {
                    break;
                }

                var part =  NodeValueToString(node.Value);
                if (!string.IsNullOrEmpty(part))
                {
                    parts.Add(part);
                }
            }

            // Parts are collected bottom-up and then reversed so the top ancestor comes first: a
            // node under Area, which is under Root, gets the prefix "Root|Area".
            parts.Reverse();
            return string.Join(NodeNameSeparator, parts.ToArray());
        }

        public static string FullNodeName(NineRays.Windows.Forms.Data.NodeBase node)
        {
            var result = NodeValueToString(node.Value);

            var prefix = NodePrefix(node);
            if (!string.IsNullOrEmpty(prefix))
            {
                // Example: prefix "Root|Area" and own value "Sign" give "Root|Area|Sign" before
                // the conversion; a top-level node has an empty prefix and uses its own value
                // alone.
                result = prefix + NodeNameSeparator + result;
            }

            return ZalvaTro.Base.Text.HexString(
                ContentManager.Util.HashUtil.HMACMD5(Encoding.Unicode.GetBytes(result), HashKey));
        }

        public void Restore(NineRays.Windows.Forms.Data.NodeBase node)
        {
            node.Expanded = Expanded;
        }
    }
}
