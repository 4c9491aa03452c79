/*
 * Carries a hit-tested map feature to attribute-editing handlers and back. FeatureAttributes reads
 * the location's current Variables. Assigning NewFeatureAttributes sets
 * DidChangeFeatureAttributes, even when the value is null or the same dictionary, and
 * CommitFeatureAttributes then writes that dictionary onto the location.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Wayfinding {
    class RoutingAttributesEventArgs : EventArgs {
        private IDictionary<string, string> _newFeatureAttributes;

        public FeatureHitTestInfo HitTestInfo { get; }

        public IDictionary<string, string> FeatureAttributes {
            get { return HitTestInfo.MapLocation.Variables; }
        }

        public IDictionary<string, string> NewFeatureAttributes {
            get { return _newFeatureAttributes; }
            set {
                _newFeatureAttributes = value;
                DidChangeFeatureAttributes = true;
            }
        }

        public bool DidChangeFeatureAttributes { get; private set; }

        public RoutingAttributesEventArgs(FeatureHitTestInfo hitTestInfo) {
            // Rejects a hit without a map location, because FeatureAttributes and
            // CommitFeatureAttributes both dereference it.
            if( hitTestInfo.MapLocation == null )
                throw new ArgumentException("hitTestInfo.MapLocation must be non-null.");
            HitTestInfo = hitTestInfo;
        }

        internal void CommitFeatureAttributes() { // Intended for only internal use.
            HitTestInfo.MapLocation.Variables = NewFeatureAttributes;
        }
    }
}
