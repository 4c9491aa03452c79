/*
 * Passes detected conflicts, and optionally the items in error, to event handlers, which can stop
 * the operation through the inherited Cancel flag. Each Conflict pairs an affected object with a
 * conflict type, the resolution currently chosen and the resolutions on offer. The chosen
 * resolution starts at the caller's default and handlers may replace it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZalvaTro.Contracts;

namespace ContentManager.DataModel
{
	public class ConflictsDetectedEventArgs : CancelEventArgs
	{
		readonly IEnumerable<Conflict> _conflicts;
		readonly IEnumerable<ILevel> _errors;

		/// <summary>
		/// Errors stays null when this constructor is used, so readers must check it before
		/// enumerating.
		/// </summary>
		public ConflictsDetectedEventArgs(IEnumerable<Conflict>conflicts)
			: this(conflicts, null)
		{
		}
		public ConflictsDetectedEventArgs(IEnumerable<Conflict> conflicts, IEnumerable<ILevel> errors)
		{
			_conflicts = conflicts;
			_errors = errors;
		}

		public IEnumerable<Conflict> Conflicts
		{
			get { return _conflicts; }
		}
		public IEnumerable<ILevel> Errors
		{
			get { return _errors; }
		}
	}

	public class Conflict
	{
		readonly object _affectedObject;
		readonly string _friendlyAffectedObject;
		readonly ConflictType _conflictType;
		List<ResolutionType> _resolutions;

		public Conflict(object affectedObject, string friendlyAffectedObject, ConflictType conflictType, ResolutionType defaultResolution, ResolutionType[] resolutions)
			: this(affectedObject, friendlyAffectedObject, conflictType, defaultResolution, new List<ResolutionType>(resolutions))
			{}
		/// <summary>
		/// This initial value is always overwritten by the constructor's defaultResolution.
		/// </summary>
		ResolutionType _resolution = ResolutionType.Ignore;

		public Conflict(object affectedObject, string friendlyAffectedObject, ConflictType conflictType, ResolutionType defaultResolution, IList<ResolutionType> resolutions)
		{
			_affectedObject = affectedObject;
			_friendlyAffectedObject = friendlyAffectedObject;
			_conflictType = conflictType;
			_resolution = defaultResolution;
			// Copied so that later changes to the caller's list are not seen here; the array
			// constructor copies a second time.
			_resolutions = new List<ResolutionType>(resolutions);
		}

		public override string ToString()
		{
			return "Conflict. Type: " + _conflictType + ", Resolution: " + _resolution + ", Affected object: " + _affectedObject;
		}

		public object AffectedObject
		{
			get { return _affectedObject; }
		}

		[ExternalProperty("property_affectedObjectDescription")]
		public string FriendlyAffectedObject
		{
			// Falls back to the affected object's ToString, which throws NullReferenceException
			// when both are null.
			get { return _friendlyAffectedObject ?? _affectedObject.ToString(); }
		}

		[ExternalProperty("property_conflictType")]
		public ConflictType ConflictType
		{
			get { return _conflictType; }
		}

		[ExternalProperty("property_conflictResolution")]
		public ResolutionType Resolution
		{
			get { return _resolution; }
			// Any value is accepted here, including one not listed in Resolutions.
			set { _resolution = value; }
		}

		[ExternalProperty("property_possibleConflictResolutions")]
		public IList<ResolutionType> Resolutions
		{
			// Returns a read-only wrapper, so callers cannot add options; derived classes replace
			// the list through the protected setter, which copies it.
			get { return _resolutions.AsReadOnly(); }
			protected set { _resolutions = new List<ResolutionType>(value); }
		}
	}
}
