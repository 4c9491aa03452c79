using System;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
    [Serializable]
    public class TopologyRef : ICloneable
    {
        public TopologyRef() { }
        /// <summary>
        /// A collection of the complete arcs in the topology
        /// </summary>
        public virtual ArcRef[] Arcs { get; set; }
        /// <summary>
        /// A collection of the nodes in the topology.
        /// </summary>
        public virtual NodeRef[] Nodes { get; set; }
        /// <summary>
        /// A list of Area definitions in the topology. All arcs
        /// reference this list of areas by index.
        /// </summary>
        public virtual AreaRef[] Areas { get; set; }
        /// <summary>
        /// A list of the names of all attributes of Areas in the topology.
        /// </summary>
        public virtual string[] AreaAttributeNames { get; set; }
        #region ICloneable
        /// <summary>
        /// Unlike ZalvaTro.Topology, TopologyRef is returned DeepClone.
        /// </summary>
        public virtual object Clone()
        {
            // Arcs, nodes and areas are deep-cloned. The name array gets a plain copy.
            return new TopologyRef
            {
                Arcs = CollectionsUtil.DeepClone(Arcs),
                Nodes = CollectionsUtil.DeepClone(Nodes),
                Areas = CollectionsUtil.DeepClone(Areas),
                AreaAttributeNames = CollectionsUtil.Clone(AreaAttributeNames)
            };
        }
        #endregion
        #region Equals
        /// <summary>
        /// Equality is by content of all four lists, not by reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            var topologyRef = obj as TopologyRef;
            return topologyRef != null
                && EqualsHelpers.ListEquals(Arcs, topologyRef.Arcs)
                && EqualsHelpers.ListEquals(Nodes, topologyRef.Nodes)
                && EqualsHelpers.ListEquals(Areas, topologyRef.Areas)
                && EqualsHelpers.ListEquals(AreaAttributeNames, topologyRef.AreaAttributeNames);
        }
        #endregion
        #region GetHashCode
        /// <summary>
        /// Hashcode based on the hashcodes of 
        /// Arcs, Nodes, Areas, and Area Attribute Names.
        /// </summary>
        public override int GetHashCode()
        {
            // Combines hashes of the same four lists that Equals compares.
            int arcsHash = EqualsHelpers.ListGetHashCode(Arcs);
            int nodesHash = EqualsHelpers.ListGetHashCode(Nodes);
            int areasHash = EqualsHelpers.ListGetHashCode(Areas);
            int areaAttributesHash = EqualsHelpers.ListGetHashCode(AreaAttributeNames);
            return HashHelper.GetHashCode(arcsHash, nodesHash, areasHash, areaAttributesHash);
        }
        #endregion
    }
}
