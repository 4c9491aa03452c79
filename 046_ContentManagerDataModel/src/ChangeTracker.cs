/*
 * Tracks edits to a data object as a log of property names to new values, plus flags for dirty and
 * new state. The Process methods compare the current and incoming values, update the caller's
 * field through ref or copy values in with Assign, then log the change and increment the owner's
 * RowToken. Enabled gates all recording. Setting IsDirty to false resets the object to clean.
 */
using System;
using System.Collections.Generic;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	public class ChangeTracker
	{
		private readonly IDictionary<string, string> _changeLog = new Dictionary<string, string>();
		private bool _isDirty;
		public static String Changed = "(changed)";

		public IDictionary<string, string> ChangeLog => _changeLog;

		public bool Enabled { get; set; }

		public bool IsNew { get; set; }
		public bool IsDirty
		{
			// Any logged change or the IsNew flag keeps this true even when _isDirty is false.
			get => _isDirty || IsNew || ChangeLog.Count > 0;
			set
			{
				_isDirty = value;
			    // Only a false assignment also clears IsNew and the log, so the getter then
			    // reports clean; assigning true leaves both alone.
			    if(!value)
			    {
			        IsNew = false;
			        ChangeLog.Clear();
			    }
			}
		}

		/// <param name="propertyName">property name</param>
		/// <param name="propertyValue">new value for property</param>
		public void AddChange(string propertyName, string propertyValue)
		{
			if(!Enabled)
			{
				return;
			}

			if(!string.IsNullOrEmpty(propertyName))
			{
				// A repeated property name overwrites its entry, so only the latest value per
				// property is kept.
				ChangeLog[propertyName] = propertyValue;
			}
			else
			{
				// An empty or null name still marks the object dirty, without adding a log entry.
				_isDirty = true;
			}
		}

		public virtual void AddIdReference(ChangeTracker target, string instanceType, string instanceName, BaseLevel owner)
		{
			// Both trackers must be enabled; the entry goes to the target's log.
			if(!target.Enabled || !Enabled)
			{
				return;
			}

			var pVal = string.Empty;

			pVal = $"{instanceType} - {instanceName}";

			target.AddChange("Added reference from", pVal);

			// The counter bumped is the owner's, not the target's.
			owner.RowToken = owner.RowToken + 1;
		}

		public virtual void DeleteIdReference(ChangeTracker target, string instanceType, string instanceName, BaseLevel owner)
		{
			if(!target.Enabled || !Enabled)
			{
				return;
			}

			var pVal = string.Empty;

			pVal = $"{instanceType} - {instanceName}";

			target.AddChange("Deleted reference from", pVal);

			owner.RowToken = owner.RowToken + 1;
		}

		public void ProcessAssociationChange<T>(ref T myAssociation, T theirAssociation, String propName, BaseLevel owner)
			where T : BaseLevel
		{
			if (!Enabled)
			{
				return;
			}

			var lb_mark = false;

			if (myAssociation == null)
			{
				if (theirAssociation != null)
				{
					myAssociation = theirAssociation;
					lb_mark = true;
				}
			}
			else
			{
				if (theirAssociation == null)
				{
					myAssociation = default(T);
					lb_mark = true;
				}
				else
				{
					// The same instance counts as no change. Same runtime type copies values into
					// the existing object so it keeps its identity; a different type replaces the
					// reference.
					if (!ReferenceEquals(myAssociation, theirAssociation))
					{
						// don't gobble up the old association
						if (myAssociation.GetType() == theirAssociation.GetType())
						{
							myAssociation.Assign(theirAssociation);
						}
						else
						{
							myAssociation = theirAssociation;
						}

						lb_mark = true;
					}
				}
			}

			if (lb_mark)
			{
				// The log holds the marker "(changed)" rather than the association's value.
				AddChange(propName, Changed);
				owner.RowToken = owner.RowToken + 1;
			}
		}

		public void ProcessChange<T>(ref T memberVar, T newVal, String propName, string propValue, BaseLevel owner)
		{
			if (!Enabled)
			{
				return;
			}

			if (IsChanged(memberVar, newVal))
			{
				var oldAssoc = memberVar as BaseLevel;
				var newAssoc = newVal as BaseLevel;

				if (oldAssoc != null && newAssoc != null && oldAssoc.GetType() == newAssoc.GetType())
				{
					oldAssoc.Assign(newVal);

					if (owner != null)
					{
						owner.RowToken = owner.RowToken + 1;
					}
				}
				else
				{
					// An object filling a previously null field takes the owner's tracking
					// setting, and every replacement object is flagged IsNew.
					if (memberVar == null && newAssoc != null && owner != null)
					{
						newAssoc.ChangeTrackingEnabled = owner.ChangeTrackingEnabled;
					}

					if (newAssoc != null)
					{
						newAssoc.IsNew = true;
					}

					memberVar = newVal;
				}

				// With propValue empty and newVal 5, the log gets "5"; a null newVal always logs
				// an empty string.
				if(String.IsNullOrEmpty(propValue))
				{
					AddChange(propName, newVal == null ? string.Empty : newVal.ToString());
				}
				else
				{
					AddChange(propName, newVal == null ? string.Empty : propValue);
				}
			}
		}

		/// <summary>
		/// FOR COLLECTION ITEMS ONLY
		/// 
		/// collection items should not inherently set themselves to "IsNew"
		/// when moved to a new Parent, unless their parents are new.
		/// 
		/// </summary>
		public void MarkCollectionItemChangedForMove(BaseLevel collectionItem)
		{
			if(!Enabled || IsNew)
			{
				return;
			}

			AddChange("Parent", Changed);

			// The Parent change is logged on this tracker, but the counter and undo notice belong
			// to the moved item.
			collectionItem.RowToken = collectionItem.RowToken + 1;

			collectionItem.UndoData.NotifyNewParent(collectionItem.Parent);
		}

		private static bool IsChanged<T>(T memberVar, T newVal)
		{
			// What counts as a change depends entirely on EqualsHelpers.ObjectEquals.
			return !EqualsHelpers.ObjectEquals(memberVar, newVal);
		}
	}
}
