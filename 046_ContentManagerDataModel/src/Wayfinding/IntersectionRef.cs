using System;
using System.Collections.Generic;
using ZalvaTro.Base;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Represents an intersection in the <see cref="PathSystem"/> by reference.
    /// </summary>
    [global::System.Serializable]
    public class IntersectionRef : BaseLevel
    {
        /// <summary>
        /// Creates new IntersectionRef object.
        /// </summary>
        public IntersectionRef()
        {
        }

        /// <summary>
        /// Creates new IntersectionRef object.
        /// </summary>
        /// <param name="vertex"></param>
        /// <param name="path1Index"></param>
        /// <param name="segment1Index"></param>
        /// <param name="path2Index"></param>
        /// <param name="segment2Index"></param>
        public IntersectionRef(MapLocation vertex, int path1Index, int segment1Index, int path2Index, int segment2Index) : base()
        {
            // A null vertex is rejected here, yet the parameterless constructor and the setter
            // allow null.
            this.Vertex = vertex ?? throw new ArgumentNullException("vertex");
            Path1Index = path1Index;
            Segment1Index = segment1Index;
            Path2Index = path2Index;
            Segment2Index = segment2Index;
        }

        /// <summary>
        /// Gets whether the name has been explicitly set or is defaulted.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets whether the intersection represented by the reference
        /// has been constructed correctly.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                // Validity is decided by the engine object that holds the indexes and the vertex.
                return _impl.IsValid;
            }
        }

        private MapLocation _vertex;
        /// <summary>
        /// Gets or sets the vertex
        /// </summary>
        [ExternalProperty("property_mapLocation")]
        public virtual MapLocation Vertex
        {
            get
            {
                return _vertex;
            }
            set
            {
                ProcessChange(ref _vertex, value);
                // The engine copy of the vertex is rebuilt on every set, so it stays in step with
                // the editor vertex; null clears it.
                _impl.Vertex = _vertex?.ToImpl();
            }
        }

        /// <summary>
        /// Gets or sets the index of the first path at the intersection
        /// </summary>
        [ExternalProperty("property_path1Index")]
        public virtual int Path1Index
        {
            get
            {
                // The indexes are kept only in the engine object, so ToImpl and Equals see them
                // with no copying step.
                return _impl.Path1Index;
            }
            set
            {
                _impl.Path1Index = value;
            }
        }

        /// <summary>
        /// Gets or sets the index of the second path at the intersection
        /// </summary>
        [ExternalProperty("property_path2Index")]
        public virtual int Path2Index
        {
            get
            {
                return _impl.Path2Index;
            }
            set
            {
                _impl.Path2Index = value;
            }
        }

        /// <summary>
        /// Gets or sets the index of the segment of the first path
        /// that contains the intersection
        /// </summary>
        [ExternalProperty("property_pathSegment1Index")]
        public virtual int Segment1Index
        {
            get
            {
                return _impl.Segment1Index;
            }
            set
            {
                _impl.Segment1Index = value;
            }
        }

        /// <summary>
        /// Gets or sets the index of the segment of the second path
        /// that contains the intersection
        /// </summary>
        [ExternalProperty("property_pathSegment2Index")]
        public virtual int Segment2Index
        {
            get
            {
                return _impl.Segment2Index;
            }
            set
            {
                _impl.Segment2Index = value;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="IntersectionRef" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The IntersectionRef to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as IntersectionRef;
            if (that == null) return false;
            if (object.ReferenceEquals(this, obj)) return true;

            // The vertex is compared twice, once in the engine form and once directly, so both
            // must agree.
            return
                EqualsHelpers.ObjectEquals(this._impl, that._impl) &&
                EqualsHelpers.ObjectEquals(this.Vertex, that.Vertex);
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for <c>this</c> object.</returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(
                this._impl,
                this.Vertex);
        }

        public override void Assign(object source)
        {
            if (object.ReferenceEquals(this, source)) return;
            base.Assign(source);

            var s = (IntersectionRef)source;
            // Indexes are plain values; only the vertex needs a deep copy when cloning.
            Vertex = Cloning ? Clone(s.Vertex) : s.Vertex;
            Path1Index = s.Path1Index;
            Path2Index = s.Path2Index;
            Segment1Index = s.Segment1Index;
            Segment2Index = s.Segment2Index;
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var result = new List<ILevel>(base.DependentPersistentItems);
                if (Vertex != null)
                    result.Add(Vertex);
                return result;
            }
        }

        /// <summary>
        /// This engine object is the only storage for the four indexes and is created once per
        /// instance.
        /// </summary>
        private readonly ZalvaTro.Wayfinding.IntersectionRef _impl = new ZalvaTro.Wayfinding.IntersectionRef();

        public virtual ZalvaTro.Wayfinding.IntersectionRef ToImpl()
        {
            // A clone is returned so callers cannot change this reference's indexes through the
            // engine object.
            return (ZalvaTro.Wayfinding.IntersectionRef)_impl.Clone();
        }

        public static IntersectionRef FromImpl(ZalvaTro.Wayfinding.IntersectionRef impl)
        {
            // A null engine vertex is carried over as a null vertex through the property setter.
            return new IntersectionRef
            {
                Vertex = impl.Vertex == null ? null : MapLocation.FromImpl(impl.Vertex),
                Path1Index = impl.Path1Index,
                Segment1Index = impl.Segment1Index,
                Path2Index = impl.Path2Index,
                Segment2Index = impl.Segment2Index
            };
        }
    }
}
