using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ContentManager.DataModel.Wayfinding;
using Path = ContentManager.DataModel.Wayfinding.Path;
using IntersectionRef = ContentManager.DataModel.Wayfinding.IntersectionRef;
using ContentManager.Util;
using TopologyRef = ContentManager.DataModel.Wayfinding.TopologyRef;
using Asset = ContentManager.DataModel.Wayfinding.Asset;
using ZalvaTro.Wayfinding;

namespace ContentManager.DataModel
{
  /// <summary>
  /// Contains all of the assets and paths created for a geographic floor.
  /// </summary>
  [Serializable]
  public class FloorData : BaseLevel
  {
    #region Private Fields

    private IList<Asset> _assets = new List<Asset>();
    private IList<string> _assetAttributeNames = new List<string>();
    private IList<Path> _paths = new List<Path>();
    private List<TopologyRef> _topologies = new List<TopologyRef>();
    private List<string> _coordinateSystemExprs = new List<string>();
    const int TempMoveIndex = -1;

    #endregion Private Fields

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="FloorData" />
    /// class.
    /// </summary>
    public FloorData()
    {
    }

    #endregion Constructor

    #region Public Properties

    /// <summary>
    /// Gets the name of the asset property.
    /// </summary>
    /// <value>The name of the x.</value>
    public static readonly string XFieldName = "X";

    /// <summary>
    /// Gets the name of the asset property.
    /// </summary>
    /// <value>The name of the y.</value>
    public static readonly string YFieldName = "Y";

    /// <summary>
    /// Gets the name of the asset property.
    /// </summary>
    /// <value>The name of the floor.</value>
    public static readonly string FloorFieldName = "Floor";

    /// <summary>
    /// Gets the name of the asset property.
    /// </summary>
    /// <value>The name of the zone.</value>
    public static readonly string ZoneFieldName = "Zone";

    [XmlIgnore]
    public override bool NameSpecified => false;

    private ICollection<IntersectionRef> _intersections = new List<IntersectionRef>();

    /// <summary>
    /// Assets have changed for the floor
    /// </summary>
    /// <value>The assets.</value>
    [XmlIgnore]
    public virtual IEnumerable<Asset> Assets
    {
      // A null list reads as empty so callers can always enumerate.
      get { return _assets ?? new List<Asset>(); }
      protected internal set { this.ProcessListChange(_assets, value); }
    }

    /// <summary>
    /// Assets have been serialized for the floor
    /// </summary>
    /// <value>
    /// The serializable assets.
    /// </value>
    [XmlArray("Assets")]
    [ExternalProperty("property_assets")]
    public virtual Asset[] SerializableAssets
    {
      get { return Assets.ToArray(); }
      // Deserialization replaces the whole list; the setter does not merge with existing assets.
      set { _assets = new List<Asset>(value); }
    }

    /// <summary>
    /// Returns all assets on the given floor.
    /// </summary>
    public virtual IEnumerable<Asset> AssetsOnFloor(int floorIndex)
    {
      return Assets.Where(a => a.Location.Floor == floorIndex);
    }

    /// <summary>
    /// Returns all assets, across all floors, that are emergency exits.
    /// </summary>
    public virtual IEnumerable<Asset> AllEgresses()
    {
      return Assets.Where(a => !string.IsNullOrEmpty(a.EgressId));
    }

    /// <summary>
    /// Deletes the floor, including all paths, topologies, and assets.
    /// </summary>
    public virtual void DeleteFloor(int floorIndex)
    {
      // update assets
      RemoveAssetsOnFloor(floorIndex);
      // Deleting floor n shifts every floor above it down by one, using TempMoveIndex (-1) as the
      // delta with an open upper bound. Items on floor n must be removed first or they would stay
      // on n while floor n+1 also lands on n.
      ShiftAssetFloors(floorIndex + 1, null, TempMoveIndex);
      // update paths
      RemovePathsOnFloor(floorIndex);
      ShiftPathFloors(floorIndex + 1, null, TempMoveIndex);
      // update intersections
      ShiftIntersectionFloors(floorIndex + 1, null, TempMoveIndex);
      // remove floor from topolgies
      if (_topologies.Count - 1 - floorIndex >= 0)
      {
        _topologies.RemoveRange(floorIndex, 1);
      }
      // remove floor from coordinate system expressions
      if (_coordinateSystemExprs != null && floorIndex < _coordinateSystemExprs.Count)
      {
        _coordinateSystemExprs.RemoveAt(floorIndex);
      }
    }

    /// <summary>
    /// Moves every item on floor oldIndex to newIndex and shifts the floors in between by one, so
    /// relative order of the other floors is kept. Example: moving 1 to 3 sends floor 1 to 3 and
    /// floors 2 and 3 down to 1 and 2. Topologies and coordinate system expressions are reordered
    /// the same way so per-floor lists stay aligned with asset and path floors.
    /// </summary>
    public virtual void MoveFloor(int oldIndex, int newIndex)
    {
      if (oldIndex < 0) throw new ArgumentException("oldIndex must be non-negative.", "oldIndex");
      if (newIndex < 0) throw new ArgumentException("newIndex must be non-negative.", "newIndex");
      if (oldIndex == newIndex) return;

      ChangeFloorForAssetsAndPaths(oldIndex, newIndex);
      ChangeFloorForTopologies(oldIndex, newIndex);
      ChangeFloorForCoordinateSystemExprs(oldIndex, newIndex);
    }

    /// <summary>
    /// The moved floor is first parked at TempMoveIndex so the shift below cannot confuse its items
    /// with items that land on the same index. Parking, shifting and restoring must run in this
    /// order.
    /// </summary>
    private void ChangeFloorForAssetsAndPaths(int oldIndex, int newIndex)
    {
      if (oldIndex == newIndex) return;

      // set old index to a temp to avoid any conflicts
      BeginFloorMove(oldIndex);

      // shift floors between oldIndex and newIndex
      int from;
      int to;
      int delta;

      // Moving down (e.g. 4 to 1) shifts floors 1..3 up by one; moving up (e.g. 1 to 4) shifts
      // floors 2..4 down by one. The range is inclusive on both ends.
      if (oldIndex > newIndex)
      {
        from = newIndex;
        to = (oldIndex - 1);
        delta = 1;
      }
      else
      {
        from = (oldIndex + 1);
        to = newIndex;
        delta = -1;
      }
      ShiftAssetFloors(from, to, delta);
      ShiftPathFloors(from, to, delta);
      ShiftIntersectionFloors(from, to, delta);

      // restore old floor with new floor index
      EndFloorMove(newIndex);
    }

    private void BeginFloorMove(int floorIndex)
    {
      foreach (Asset asset in _assets.Where(a => (a.Location.Floor == floorIndex)))
      {
        asset.Location.Floor = TempMoveIndex;
      }

      foreach (Path path in _paths.Where(p => (p.FloorIndex == floorIndex)))
      {
        path.FloorIndex = TempMoveIndex;
      }

      foreach (IntersectionRef intersection in _intersections.Where(p => (p.Vertex.Floor == floorIndex)))
      {
        intersection.Vertex.Floor = TempMoveIndex;
      }
    }

    private void EndFloorMove(int floorIndex)
    {
      foreach (Asset asset in _assets.Where(a => (a.Location.Floor == TempMoveIndex)))
      {
        asset.Location.Floor = floorIndex;
      }

      foreach (Path path in _paths.Where(p => (p.FloorIndex == TempMoveIndex)))
      {
        path.FloorIndex = floorIndex;
      }

      foreach (IntersectionRef intersection in _intersections.Where(p => (p.Vertex.Floor == TempMoveIndex)))
      {
        intersection.Vertex.Floor = floorIndex;
      }
    }

    private void ShiftAssetFloors(int fromFloorIndex, int? toFloorIndex, int delta)
    {
      foreach (Asset asset in _assets.Where(a => IsFloorIndexInRange(a.Location.Floor, fromFloorIndex, toFloorIndex)))
      {
        asset.Location.Floor = asset.Location.Floor + delta;
      }
    }

    private void ShiftPathFloors(int fromFloorIndex, int? toFloorIndex, int delta)
    {
      foreach (Path path in _paths.Where(p => IsFloorIndexInRange(p.FloorIndex, fromFloorIndex, toFloorIndex)))
      {
        path.FloorIndex = path.FloorIndex + delta;
      }
    }

    private void ShiftIntersectionFloors(int fromFloorIndex, int? toFloorIndex, int delta)
    {
      foreach (IntersectionRef intersection in _intersections.Where(
          ir => IsFloorIndexInRange(ir.Vertex.Floor, fromFloorIndex, toFloorIndex)))
      {
        intersection.Vertex.Floor = intersection.Vertex.Floor + delta;
      }
    }

    /// <summary>
    /// A null upper bound means the range is open, so every floor at or above fromFloorIndex
    /// matches.
    /// </summary>
    private bool IsFloorIndexInRange(int floorIndex, int fromFloorIndex, int? toFloorIndex)
    {
      bool inRange = (floorIndex >= fromFloorIndex);
      if (inRange && toFloorIndex.HasValue) inRange = (floorIndex <= toFloorIndex.Value);
      return inRange;
    }

    /// <summary>
    /// The list is padded with nulls up to the larger index first so RemoveAt and Insert stay in
    /// range. Example: with two entries, moving 0 to 4 pads to five entries, then removes index 0
    /// and inserts it at 4.
    /// </summary>
    private void ChangeFloorForTopologies(int oldIndex, int newIndex)
    {
      if (_topologies != null)
      {
        EnsureTopologiesAccommodatesFloorIndex(Math.Max(oldIndex, newIndex));
        TopologyRef refAtOldIndex = GetToplogyRef(oldIndex);
        _topologies.RemoveAt(oldIndex);
        _topologies.Insert(newIndex, refAtOldIndex);
      }
    }

    /// <summary>
    /// Same padding and reordering as for topologies, with null entries filling floors that have no
    /// expression.
    /// </summary>
    private void ChangeFloorForCoordinateSystemExprs(int oldIndex, int newIndex)
    {
      if (_coordinateSystemExprs != null)
      {
        EnsureCoordinateSystemsAccommodatesFloorIndex(Math.Max(oldIndex, newIndex));
        string exprAtOldIndex = GetCoordinateSystemExpr(oldIndex);
        _coordinateSystemExprs.RemoveAt(oldIndex);
        _coordinateSystemExprs.Insert(newIndex, exprAtOldIndex);
      }
    }

    /// <summary>
    /// Set assets on floor.
    /// </summary>
    public virtual void SetAssetsOnFloor(int floorIndex, IEnumerable<Asset> assets)
    {
      RemoveAssetsOnFloor(floorIndex);
      if (assets != null)
      {
        foreach (Asset asset in assets) AddAsset(asset);
      }
    }

    /// <summary>
    /// Remove assets on floor.
    /// </summary>
    public virtual void RemoveAssetsOnFloor(int floorIndex)
    {
      // Walks backwards so RemoveAt does not shift the indices still to be visited.
      for (int iAsset = (_assets.Count - 1); iAsset >= 0; iAsset--)
      {
        if (_assets[iAsset].Location.Floor == floorIndex) _assets.RemoveAt(iAsset);
      }
    }

    /// <summary>
    /// Add an asset to the floor.
    /// </summary>
    public virtual void AddAsset(Asset asset)
    {
      _assets.Add(asset);
    }

    /// <summary>
    /// Gets or sets the asset attribute names.
    /// </summary>
    [XmlIgnore]
    public virtual IEnumerable<string> AssetAttributeNames
    {
      get
      {
        return _assetAttributeNames ?? new List<string>();
      }
      protected internal set { this.ProcessListChange(_assetAttributeNames, value); }
    }

    /// <summary>
    /// Gets or sets the asset attribure names for DB serialization.
    /// </summary>
    [XmlIgnore]
    public virtual string DbSerializableAssetAttributeNames
    {
      get { return JsonListSerializer.Serialize(_assetAttributeNames); }
      set
      {
        // Fills the existing list from the JSON text.
        JsonListSerializer.Deserialize(value, _assetAttributeNames);
      }
    }

    /// <summary>
    /// Gets or sets the asset attribure names for serialization.
    /// </summary>
    [XmlArray("AssetAttributeNames")]
    [ExternalProperty("property_assetAttributeNames")]
    public virtual string[] SerializableAssetAttributeNames
    {
      get { return _assetAttributeNames.ToArray(); }
      set { _assetAttributeNames = new List<string>(value); }
    }

    /// <summary>
    /// Gets or sets the how the floor path should handle multiple possible paths
    /// </summary>
    [XmlIgnore]
    public virtual MultiplePathDrawBehavior PathDrawBehavior { get; set; }

    public enum MultiplePathDrawBehavior
    {
      ShortestPath = 0,
      AllPaths = 1,
      AllFromBest = 2
    }

    /// <summary>
    /// Gets or sets the how the floor path should handle multiple possible paths
    /// </summary>
    [XmlElement("PathDrawBehavior")]
    public virtual string SerializablePathDrawBehavior
    {
      get { return PathDrawBehavior.ToString(); }
      // Unrecognized or missing text falls back to ShortestPath.
      set { PathDrawBehavior = EnumUtils.Convert(this, value, MultiplePathDrawBehavior.ShortestPath); }
    }

    /// <summary>
    /// Adds an asset attribute to each asset.
    /// </summary>
    public virtual void AddAssetAttribute(string attributeName)
    {
      // Keeps each asset's attribute list parallel to the attribute names by appending an empty
      // value. An asset with no list gets an empty one instead, so it does not receive the
      // placeholder value.
      foreach (Asset asset in Assets)
      {
        if (asset.Attributes == null)
        {
          asset.Attributes = new List<string>();
        }
        else
        {
          asset.AddAttribute(string.Empty);
        }
      }

      if (_assetAttributeNames == null) _assetAttributeNames = new List<string>();
      _assetAttributeNames.Add(attributeName);
    }

    /// <summary>
    /// Deletes the asset attribute.
    /// </summary>
    public virtual void DeleteAssetAttribute(int index)
    {
      // Out-of-range indices are ignored rather than throwing; the value is removed from every
      // asset before the name so positions stay aligned.
      if (0 <= index && index < _assetAttributeNames.Count)
      {
        foreach (Asset asset in Assets)
        {
          asset.RemoveAttributeAt(index);
        }

        _assetAttributeNames.RemoveAt(index);
      }
    }

    /// <summary>
    /// Gets or sets the paths.
    /// </summary>
    /// <value>The paths.</value>
    [XmlIgnore]
    public virtual IEnumerable<Path> Paths
    {
      get { return _paths; }
      protected internal set { this.ProcessListChange(_paths, value); }
    }

    /// <summary>
    /// Gets the paths.
    /// </summary>
    /// <value>The paths.</value>
    [XmlArray("Paths")]
    [ExternalProperty("property_paths")]
    public virtual Path[] SerializablePaths
    {
      get { return Paths.ToArray(); }
      set { _paths = new List<Path>(value); }
    }

    [XmlArray("Intersections")]
    [ExternalProperty("property_intersections")]
    public virtual IntersectionRef[] SerializableIntersections
    {
      get { return Intersections.ToArray(); }
      set { _intersections = new List<IntersectionRef>(value); }
    }

    [XmlIgnore]
    public virtual IEnumerable<IntersectionRef> Intersections
    {
      get { return _intersections; }
      protected internal set { this.ProcessListChange(_intersections, value); }
    }

    /// <summary>
    /// Gets topologies.
    /// </summary>
    [XmlIgnore]
    public virtual IEnumerable<TopologyRef> Topologies
    {
      get
      {
        return _topologies ?? new List<TopologyRef>();
      }
      protected internal set { this.ProcessListChange(_topologies, value); }
    }

    /// <summary>
    /// Gets or sets topologies.
    /// </summary>
    [XmlArray("Topologies")]
    public virtual TopologyRef[] SerializableTopologies
    {
      get { return Topologies.ToArray(); }
      set
      {
        // A null array from the serializer leaves the current topologies in place.
        if (value != null)
        {
          _topologies = new List<TopologyRef>(value);
        }
      }
    }

    /// <summary>
    /// Returns the topology for the given floor.
    /// </summary>
    /// <param name="floorIndex">
    /// The index of the floor. Must be non-negative.
    /// </param>
    /// <returns>
    /// A Topology, or null if there isn't a topology for the given floor.
    /// </returns>
    public virtual Topology GetTopology(int floorIndex)
    {
      TopologyRef topologyRef = GetToplogyRef(floorIndex);
      var builder = (topologyRef == null) ? null : new TopologyBuilder(topologyRef);
      return (builder == null) ? null : builder.ToTopology();
    }

    /// <summary>
    /// Negative indices throw; indices past the end read as no topology.
    /// </summary>
    private TopologyRef GetToplogyRef(int floorIndex)
    {
      if (floorIndex < 0) throw new ArgumentOutOfRangeException("floorIndex");

      if (_topologies == null || floorIndex >= _topologies.Count)
      {
        return null;
      }

      return _topologies[floorIndex];
    }

    /// <summary>
    /// Removes the topology at the given floor index, if one exists.
    /// </summary>
    /// <param name="floorIndex">
    /// The index of the floor. Must be non-negative.
    /// </param>
    public virtual void RemoveTopologyOnFloor(int floorIndex)
    {
      SetTopology(floorIndex, null);
    }

    /// <summary>
    /// Sets the topology at the of the given floor.
    /// </summary>
    /// <param name="floorIndex">
    /// The index of the floor. Must be non-negative.
    /// </param>
    /// <param name="topology">
    /// The Topology for the floor. May be null.
    /// </param>
    public virtual void SetTopology(int floorIndex, Topology topology)
    {
      var topologyRef = (topology == null) ? null : new TopologyRefBuilder(topology).ToRef();
      SetTopologyRef(floorIndex, topologyRef);
    }

    /// <summary>
    /// Setting null on a missing list does nothing, so clearing a topology never creates storage.
    /// Otherwise the list is padded with nulls so any non-negative index can be assigned.
    /// </summary>
    private void SetTopologyRef(int floorIndex, TopologyRef topologyRef)
    {
      if (floorIndex < 0) throw new ArgumentOutOfRangeException("floorIndex");

      if (_topologies == null)
      {
        // short circuit if we're inserting null in a null list.
        if (topologyRef == null) return;

        _topologies = new List<TopologyRef>();
      }

      EnsureTopologiesAccommodatesFloorIndex(floorIndex);
      _topologies[floorIndex] = topologyRef;
    }

    /// <summary>
    /// Pads with nulls so the list holds at least floorIndex + 1 entries. Example: with three
    /// entries, index 5 adds three nulls.
    /// </summary>
    private void EnsureTopologiesAccommodatesFloorIndex(int floorIndex)
    {
      int countToPad = (floorIndex + 1) - _topologies.Count;
      if (countToPad > 0) _topologies.AddRange(Enumerable.Repeat((TopologyRef)null, countToPad));
    }

    /// <summary>
    /// Gets the coordinate system expressions.
    /// </summary>
    [XmlIgnore]
    public virtual IEnumerable<string> CoordinateSystemExprs
    {
      get
      {
        return _coordinateSystemExprs;
      }
      protected internal set { this.ProcessListChange(_coordinateSystemExprs, value, "Coordinate system expressions"); }
    }

    /// <summary>
    /// Gets the coordinate system exprs for DB serialization.
    /// </summary>
    [XmlIgnore]
    public virtual string DbSerializableCoordinateSystemExprs
    {
      get { return JsonListSerializer.Serialize(_coordinateSystemExprs); }
      set
      {
        JsonListSerializer.Deserialize(value, _coordinateSystemExprs);
      }
    }

    /// <summary>
    /// Gets the coordinate system exprs for serialization.
    /// </summary>
    [XmlArray("CoordinateSystemExprs")]
    public virtual string[] SerializableCoordinateSystemExprs
    {
      get { return _coordinateSystemExprs.ToArray(); }
      set { _coordinateSystemExprs = new List<string>(value); }
    }

    /// <summary>
    /// Returns the coordinate system expression for the given floor, or null if
    /// there isn't one.
    /// </summary>
    /// <param name="floorIndex">
    /// The index of the floor.
    /// </param>
    /// <returns>
    /// The coordinate system expression, or null.
    /// </returns>
    public virtual string GetCoordinateSystemExpr(int floorIndex)
    {
      // Negative indices throw; indices past the end return null.
      if (floorIndex < 0) throw new ArgumentOutOfRangeException("floorIndex");

      string result = null;
      if (_coordinateSystemExprs != null && floorIndex < _coordinateSystemExprs.Count)
      {
        result = _coordinateSystemExprs[floorIndex];
      }

      return result;
    }

    /// <summary>
    /// Sets the coordinate system for the given floor.
    /// </summary>
    /// <param name="floorIndex">
    /// The index of the floor.
    /// </param>
    /// <param name="expr">
    /// The coordinate system expression.
    /// </param>
    public virtual void SetCoordinateSystemExpr(int floorIndex, string expr)
    {
      if (floorIndex < 0) throw new ArgumentOutOfRangeException("floorIndex");

      EnsureCoordinateSystemsAccommodatesFloorIndex(floorIndex);
      _coordinateSystemExprs[floorIndex] = expr;
    }

    /// <summary>
    /// Creates the list if needed, then pads with nulls to hold maxFloorIndex + 1 entries.
    /// </summary>
    private void EnsureCoordinateSystemsAccommodatesFloorIndex(int maxFloorIndex)
    {
      if (_coordinateSystemExprs == null) _coordinateSystemExprs = new List<string>();
      int countToPad = (maxFloorIndex + 1) - _coordinateSystemExprs.Count;
      if (countToPad > 0)
      {
        _coordinateSystemExprs.AddRange(Enumerable.Repeat((string)null, countToPad));
      }
    }

    /// <summary>
    /// Trims the coordinate system expressions array, removing any trailing 
    /// elements that are null or whitespace.
    /// </summary>
    public virtual void TrimCoordinateSystemExprs()
    {
      // Stops at the first non-blank entry from the end, so blank entries in the middle are kept
      // to preserve floor positions.
      if (_coordinateSystemExprs != null)
      {
        // remove trailing null or whitespace expressions
        for (int i = (_coordinateSystemExprs.Count - 1);
          i >= 0 && string.IsNullOrWhiteSpace(_coordinateSystemExprs[i]);
          i--)
        {
          _coordinateSystemExprs.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Returns the paths on the given floor.
    /// </summary>
    public virtual PathSystem GetPathsOnFloor(int floorIndex)
    {
      // Intersections refer to paths by their index in the whole path list, so iPath counts every
      // path, not only those on this floor. An intersection is included if either of its paths is
      // on the floor, and the set drops duplicates.
      var paths = new List<Path>();
      var intersections = new HashSet<IntersectionRef>();

      int iPath = 0;
      foreach (Path path in _paths)
      {
        if (path.FloorIndex == floorIndex)
        {
          paths.Add(path);

          // find all intersections that refer to this path
          foreach (IntersectionRef intersectionRef in _intersections.Where(
              x => (x.Path1Index == iPath || x.Path2Index == iPath)
          ))
          {
            intersections.Add(intersectionRef);
          }
        }

        ++iPath;
      }

      IEnumerable<PathSystemIntersection> pathSystemIntersections =
          intersections.Select(x => new PathSystemIntersection(x, _paths));

      return new PathSystem(paths, pathSystemIntersections);
    }

    /// <summary>
    /// Removes paths from the given floor.
    /// </summary>
    public virtual void RemovePathsOnFloor(int floorIndex)
    {
      SetPathsOnFloor(floorIndex, PathSystem.Empty());
    }

    /// <summary>
    /// Sets the paths for the given floor.
    /// </summary>
    public virtual void SetPathsOnFloor(int floorIndex, PathSystem pathSystem)
    {
      // Intersections are turned into PathSystemIntersection against the current path list before
      // it is replaced, because their path indices are only valid for that list. They are then
      // rebuilt with ToRef against the new list, whose indices change once this floor's paths are
      // removed and the new ones appended at the end.
      if (pathSystem == null) throw new ArgumentNullException("pathSystem");

      var pathSysIntersections = _intersections
          .Where(x => x.Vertex.Floor != floorIndex)
          .Select(x => new PathSystemIntersection(x, _paths))
          .ToList();

      List<Path> newPaths = _paths.Where(p => p.FloorIndex != floorIndex)
          .Concat(pathSystem.Paths)
          .ToList();

      IEnumerable<IntersectionRef> newIntersections = pathSysIntersections
          .Concat(pathSystem.Intersections)
          .Select(x => x.ToRef(newPaths));

      // Paths must be assigned before the intersections, which were resolved against newPaths.
      Paths = newPaths;
      Intersections = newIntersections;
    }

    #endregion Public Properties

    /// <summary>
    /// Initializes the target reference to represent the same value as the source value.
    /// </summary>
    /// <param name="source">
    /// The source object.
    /// </param>
    public override void Assign(object source)
    {
      // Assigning an object to itself returns early so the lists are not replaced by themselves.
      if (this == source) return;

      base.Assign(source);

      var content = (FloorData)source;
      // When Cloning, each list is deep-copied; otherwise the source's collections are passed
      // straight through ProcessListChange.
      Paths = Cloning ? this.CloneEnumerable(content.Paths) : content.Paths;
      Intersections = Cloning ? this.CloneEnumerable(content.Intersections) : content.Intersections;
      Assets = Cloning ? this.CloneEnumerable(content.Assets) : content.Assets;
      AssetAttributeNames = Cloning ? this.CloneEnumerable(content.AssetAttributeNames) : content.AssetAttributeNames;
      Topologies = Cloning ? this.CloneEnumerable(content.Topologies) : content.Topologies;
      CoordinateSystemExprs = Cloning ? this.CloneEnumerable(content.CoordinateSystemExprs) : content.CoordinateSystemExprs;
      PathDrawBehavior = content.PathDrawBehavior;
    }

    /// <summary>
    /// Inserts an asset attribute at the specified index.
    /// </summary>
    /// <param name="index">The position of the insertion.</param>
    /// <param name="attributeName">The name of the attribute.</param>
    public virtual void InsertAssetAttribute(int index, string attributeName)
    {
      // Each asset gets an empty value at the same position so values stay aligned with the names.
      _assetAttributeNames.Insert(index, attributeName);
      foreach (Asset asset in Assets)
      {
        if (asset.Attributes == null) continue;
        var values = asset.Attributes.ToList();
        if (index <= values.Count)
        {
          values.Insert(index, string.Empty);
          asset.Attributes = values;
        }
      }
    }

    /// <summary>
    /// Renames an asset attribute.
    /// </summary>
    /// <param name="index">The index of the attribute.</param>
    /// <param name="newName">The new name of the attribute.</param>
    public virtual void RenameAssetAttribute(int index, string newName)
    {
      _assetAttributeNames[index] = newName;
    }

    /// <summary>
    /// Gets the index of the first occurence of a given
    /// attribute value.
    /// </summary>
    /// <param name="attributeName">The value to search for.</param>
    /// <returns>The index of the first occurence for the given attribute.</returns>
    public virtual int IndexOfAttribute(string attributeName)
    {
      return _assetAttributeNames.IndexOf(attributeName);
    }

    /// <summary>
    /// Gets the value of an attribute from a given asset.
    /// </summary>
    /// <param name="asset">The ZalvaTro.Wayfinding.Asset object.</param>
    /// <param name="attributeName">The partial attribute name (should not include .Attributes).</param>
    /// <returns>The value for the given attribute.</returns>
    public virtual string AttributeValue(ZalvaTro.Wayfinding.Asset asset, string attributeName)
    {
      // Returns null when the name is unknown; otherwise the value is read by the name's position
      // in the attribute list.
      int index = IndexOfAttribute(attributeName);
      if (index < 0) return null;

      return asset.AttributeAt(index);
    }

    /// <summary>
    /// Paths, assets and intersections are persisted along with the floor.
    /// </summary>
    protected override IList<ILevel> DependentPersistentItems
    {
      get
      {
        var output = new List<ILevel>(base.DependentPersistentItems);
        output.AddRange(_paths);
        output.AddRange(_assets);
        output.AddRange(_intersections);
        return output;
      }
    }
  }

  /// <summary>
  /// Map content opened by URL; the URL may be empty and cannot point to a file.
  /// </summary>
  public class GoogleEarthContent : InteractiveContent
  {
    public override bool IsUrlBased()
    {
      return true;
    }

    public override bool CanUrlReferenceFile()
    {
      return false;
    }
    [XmlIgnore]
    public override TimeSpan IdleTimerDuration { get => base.IdleTimerDuration; set => base.IdleTimerDuration = value; }

    public override bool CanUrlBeEmpty()
    {
      return true;
    }
  }

}
