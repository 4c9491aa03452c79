/*
 * Provides the event-argument types for a rectangle tracker, plus the list that holds the controls
 * it tracks. RectTrackerItem wraps one ITrackable. For a LiveData.FieldControl it also keeps a
 * snapshot of that control's menu-capability flags. RectTrackerItems applies moves and resizes to
 * every member and hooks the tracker's Paint and Resize handlers onto each Control member. When a
 * second item is added, it restricts every FieldControl's menu options. Removing items restores
 * each FieldControl's flags from its snapshot, including the last one left when only one remains.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ContentManager.UI.Shared;

namespace ContentManager.UI.Forms.Controls
{
	#region PeerListEventArgs

	/// <summary>
	/// Stores a collection of peer controls.
	/// </summary>
	public class PeerListEventArgs : EventArgs
	{
		/// <summary>
		/// The field is readonly, but the list itself is mutable, so senders and handlers share and
		/// fill this same instance.
		/// </summary>
		public readonly List<ITrackable> Peers = new List<ITrackable>();
	}

	#endregion

	#region PeerSnapEventArgs

	/// <summary>
	/// For PeerSnap events.
	/// </summary>
	public class PeerSnapEventArgs : EventArgs
	{
		public ITrackable Peer { get; set; }
		public bool CanSnap { get; set; }
	}

	#endregion

	#region TrackingEventArgs

	/// <summary>
	/// Passes the current bounds when a resizing has begun, and passes the new bounds when a resizing is finishing.
	/// (Used with TrackingBegin and TrackingEnd events.)
	/// </summary>
	public class TrackingEventArgs : EventArgs
	{
		public Rectangle Bounds { get; set; }
		public ResizeBorder ResizeBorder { get; set; }
	}

	#endregion

	/// <summary>
	/// Passes a bounding rect and collection of items affected.  Can be used for painting.
	/// </summary>
	public class TrackedControlEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the array reference passed to the constructor, so changes the caller makes to that
		/// array stay visible to receivers.
		/// </summary>
		public readonly ITrackable[] TrackedControls;
		public readonly RectTracker RectTracker;

		public TrackedControlEventArgs(RectTracker rectTracker, ITrackable[] trackedControls)
		{
			RectTracker = rectTracker;
			TrackedControls = trackedControls;
		}
	}

	/// <summary>
	/// Element that associates a RectTracker with an ITrackable item and a corresponding temporary, previous bounds.
	/// </summary>
	public class RectTrackerItem
	{
		private readonly ITrackable _Tracked;

		/// <summary>
		/// AddItem fills this with an RtiPropertiesFieldControl snapshot when the item is a
		/// LiveData.FieldControl, and null otherwise.
		/// </summary>
		private readonly Object _TrackedProperties;

		public ITrackable Tracked
		{
			get { return _Tracked; }
		}

		public Object Properties
		{
			get { return _TrackedProperties; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="track"></param>
		/// <param name="properties"></param>
		public RectTrackerItem(ITrackable track, Object properties = null)
		{
			_Tracked = track;
			_TrackedProperties = properties;
		}

		#region Pass-Throughs

		/// <summary>
		/// Pass-through members read and write the tracked object directly, so setting Bounds here
		/// moves the real control.
		/// </summary>
		public Point Location
		{
			set { _Tracked.Location = value; }
			get { return _Tracked.Location; }
		}

		public Size Size
		{
			set { _Tracked.Size = value; }
			get { return _Tracked.Size; }
		}

		public Rectangle Bounds
		{
			set { _Tracked.Bounds = value; }
			get { return _Tracked.Bounds; }
		}

		public Control Parent
		{
			get { return _Tracked.Parent; }
		}

		public Object Tag
		{
			get { return _Tracked.Tag; }
			set { _Tracked.Tag = value; }
		}

		#endregion
	}

	public class RectTrackerItems : List<RectTrackerItem>
	{
		/// <summary>
		/// Used only by AdjustBounds, as the floor a member's width or height is clamped to.
		/// </summary>
		protected Size _minimumControlSize = new Size(8, 8);

		public Point Location
		{
			get
			{
				// The group's location is the top-left corner of the union rectangle computed by
				// Bounds.
				return Bounds.Location;
			}
			set
			{
				// With several items, each member is given the same point rather than an offset,
				// so they end up stacked; AdjustLocation and AdjustBounds keep relative positions
				// instead.
				if (Count == 1)
				{
					this[0].Location = value;
				}
				else
				{
					foreach (RectTrackerItem t in this)
					{
						t.Location = value;
					}
				}
			}
		}

		public Size Size
		{
			get
			{
				// The group's size is that of the union rectangle; for example, members at
				// (0,0,10,10) and (20,5,10,10) give a size of 30x15.
				return Bounds.Size;
			}
			set
			{
				if (Count == 1)
				{
					this[0].Size = value;
				}
				else
				{
					foreach (RectTrackerItem t in this)
					{
						t.Size = value;
					}
				}
			}
		}

		public Rectangle Bounds
		{
			get
			{
				// An empty list returns this zero rectangle.
				var rect = new Rectangle(0, 0, 0, 0);
				bool first = true;

				foreach (RectTrackerItem t in this)
				{
					if (first)
					{
						first = false;
						// The first member seeds the union. If its Tracked is null, the seed stays
						// the zero rectangle and is then unioned with later members.
						if (t.Tracked != null) rect = t.Bounds;
					}
					else
					{
						rect = Rectangle.Union(rect, t.Bounds);
					}
				}
				return rect;
			}
			set
			{
				// As with Location and Size, several members all receive the identical rectangle.
				if (Count == 1)
				{
					this[0].Bounds = value;
				}
				else
				{
					foreach (RectTrackerItem t in this)
					{
						t.Bounds = value;
					}
				}
			}
		}

		/// <summary>
		/// Aligns every member's top edge to one value while keeping each member's X position.
		/// </summary>
		public void SetTop(int top)
		{
			foreach (RectTrackerItem t in this)
			{
				var p = new Point(t.Location.X, top);
				t.Location = p;
			}
		}

		public void SetLeft(int left)
		{
			foreach (RectTrackerItem t in this)
			{
				var p = new Point(left, t.Location.Y);
				t.Location = p;
			}
		}

		/// <summary>
		/// Gives every member the same height while keeping each member's width.
		/// </summary>
		public void SetHeight(int height)
		{
			foreach (RectTrackerItem t in this)
			{
				var s = new Size(t.Size.Width, height);
				t.Size = s;
			}
		}

		public void SetWidth(int width)
		{
			foreach (RectTrackerItem t in this)
			{
				var s = new Size(width, t.Size.Height);
				t.Size = s;
			}
		}

		/// <summary>
		/// Shifts every member by the same offset, so their positions relative to each other are
		/// preserved.
		/// </summary>
		public void AdjustLocation(int dx, int dy)
		{
			foreach (RectTrackerItem c in this)
			{
				Point p = c.Location;
				p.Offset(dx, dy);
				c.Location = p;
			}
		}

		/// <summary>
		/// Grows or shrinks every member by the same amount. Unlike AdjustBounds, no minimum size
		/// is applied.
		/// </summary>
		public void AdjustWidthHeight(int dw, int dh)
		{
			foreach (RectTrackerItem c in this)
			{
				var s = new Size(c.Size.Width + dw, c.Size.Height + dh);
				c.Size = s;
			}
		}

		/// <summary>
		/// Refresh repaints each Control member synchronously. Members that are not Controls are
		/// skipped.
		/// </summary>
		public void Refresh()
		{
			foreach (RectTrackerItem tvi in this)
			{
				(tvi.Tracked as Control)?.Refresh();
			}
		}

		public void Invalidate()
		{
			foreach (RectTrackerItem tvi in this)
			{
				(tvi.Tracked as Control)?.Invalidate();
			}
		}

		/// <summary>
		/// The rectangle is given in the client coordinates of from. It is mapped to screen
		/// coordinates and then into each member's client coordinates, so the same screen area is
		/// invalidated on every member. A null from does nothing.
		/// </summary>
		public void Invalidate(Rectangle r, Control from)
		{
			if (from == null) return;

			Rectangle rScreen = from.RectangleToScreen(r);

			foreach (RectTrackerItem tvi in this)
			{
				var c = tvi.Tracked as Control;

				c?.Invalidate(c.RectangleToClient(rScreen));
			}
		}

		/// <summary>
		/// Detaches the tracker's handlers and restores each FieldControl's saved flags. The flags
		/// are restored only inside the Control branch.
		/// </summary>
		public void RemoveAllItems(RectTracker tracker)
		{
			foreach (RectTrackerItem tvi in this)
			{
				if (tvi.Tracked is Control c)
				{
					//Remove the tracker's event handlers.
					c.Paint -= tracker.TrackedControl_Paint;
					c.Resize -= tracker.TrackedControl_Resize;

					//Restore original values, context menu, etc., for FieldControls.
					if (tvi.Tracked is LiveData.FieldControl fc)
					{
						if (tvi.Properties is RtiPropertiesFieldControl p)
							p.ResetOriginalValues(fc);
					}
				}
			}
			// Clear runs after the loop so the list is not modified while it is being enumerated.
			Clear();
		}

		/// <summary>
		/// Handlers are unhooked even when the item is not in the list. A null tracker or item
		/// returns without any change.
		/// </summary>
		public void RemoveItem(RectTracker tracker, ITrackable item)
		{
			if (tracker == null || item == null) return;

			if (item is Control c)
			{
				//Remove the tracker's event handlers from the specified control.
				c.Paint -= tracker.TrackedControl_Paint;
				c.Resize -= tracker.TrackedControl_Resize;
			}

			// The == here compares interface references, so only the identical object matches.
			RectTrackerItem tvi = Find(t => t.Tracked == item);
			if (tvi != null)
			{
				//Restore original values, context menu, etc., for FieldControls.
				if (tvi.Tracked is LiveData.FieldControl fc)
				{
					if (tvi.Properties is RtiPropertiesFieldControl p)
						p.ResetOriginalValues(fc);
				}
				Remove(tvi);

				//A single field left selected gets its own context menu, etc., back.
				if (Count == 1 && this[0].Tracked is LiveData.FieldControl rest && this[0].Properties is RtiPropertiesFieldControl restProps)
					restProps.ResetOriginalValues(rest);
			}
		}

		/// <summary>
		/// The snapshot is taken before any restriction, so it captures the control's own flags.
		/// Nothing here stops an item already in the list from being added again; ContainsTrackable
		/// performs that check.
		/// </summary>
		public void AddItem(RectTracker tracker, ITrackable item)
		{
			//default control add tracker
			Object values = GetStartProperties(item);
			Add(new RectTrackerItem(item, values));

			if (item is Control c)
			{
				//Add the tracker's event handlers to the specified control and refresh it.
				c.Paint += tracker.TrackedControl_Paint;
				c.Resize += tracker.TrackedControl_Resize;
				// Refresh raises Paint at once, so the tracker's newly attached Paint handler
				// draws on the control immediately.
				c.Refresh();
			}

			//If this is not the first item in the set, we must set it's context menu, etc.
			if (Count > 1) LimitMenu();
		}

		/// <summary>
		/// Controls are brought forward in list order, so the last member added ends up topmost.
		/// </summary>
		public void BringItemsToFront()
		{
			foreach (RectTrackerItem tvi in this)
			{
				(tvi.Tracked as Control)?.BringToFront();
			}
		}

		/// <summary>
		/// Moves and resizes every member by the difference between the group's current bounds and
		/// updateBounds. For example, group (10,10,100,50) and update (15,10,80,50) give dx=5 and
		/// dw=-20. A member (10,10,30,20) then becomes (15,10,10,20), while a member 25 wide would
		/// come out at 5 and is clamped to 8.
		/// </summary>
		public void AdjustBounds(Rectangle updateBounds)
		{
			Rectangle b = Bounds;

			//Get differences
			int dx = updateBounds.Left - b.Left;
			int dy = updateBounds.Top - b.Top;
			int dw = updateBounds.Width - b.Width;
			int dh = updateBounds.Height - b.Height;

			//For each member apply the same adjustments, being careful to avoid minimum size issues.
			foreach (RectTrackerItem tvi in this)
			{
				// Members with a null Tracked are skipped.
				if (tvi.Tracked != null)
				{
					Rectangle bounds = tvi.Bounds;
					bounds.X += dx;
					bounds.Y += dy;
					// This is the same test as width+dw > minimum. Any result of 8 or less is set
					// to the minimum.
					if (bounds.Width - _minimumControlSize.Width + dw > 0)
					{
						bounds.Width += dw;
					}
					else
					{
						bounds.Width = _minimumControlSize.Width;
					}
					if (bounds.Height - _minimumControlSize.Height + dh > 0)
					{
						bounds.Height += dh;
					}
					else
					{
						bounds.Height = _minimumControlSize.Height;
					}

					tvi.Bounds = bounds;
				}
			}
		}

		/// <summary>
		/// Only LiveData.FieldControl members are committed; other members are ignored.
		/// </summary>
		public void CommitEdit()
		{
			foreach (RectTrackerItem tvi in this)
			{
				if (tvi.Tracked is LiveData.FieldControl fc)
					fc.CommitEdit();
			}
		}

		#region Private Methods

		/// <summary>
		/// Applies the reduced multi-selection menu to every FieldControl member that has a
		/// snapshot.
		/// </summary>
		private void LimitMenu()
		{
			foreach (RectTrackerItem tvi in this)
			{
				LiveData.FieldControl fc = tvi.Tracked as LiveData.FieldControl;
				if (fc != null)
				{
					var p = tvi.Properties as RtiPropertiesFieldControl;
					if (p != null)
						p.LimitMenuOptions(fc);
				}
			}
		}

		/// <summary>
		/// Returns a flag snapshot for a LiveData.FieldControl, and null for any other item.
		/// </summary>
		private Object GetStartProperties(ITrackable item)
		{
			object result = null;

			var fc = item as LiveData.FieldControl;
			if (fc != null)
			{
				result = new RtiPropertiesFieldControl(fc);
			}

			return result;
		}
		#endregion

		#region ContainsTrackable

		/// <summary>
		/// Determines if the specified control is one that we're tracking.
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public bool ContainsTrackable(ITrackable t)
		{
			// A null argument returns false without searching. Otherwise it matches by reference
			// on Tracked.
			if (t == null) return false;
			return Find(item => item.Tracked == t) != null;
		}

		#endregion
	}

	/// <summary>
	/// Container for control settings so we can reset all their menu options when we no longer have them selected.
	/// </summary>
	class RtiPropertiesFieldControl
	{
		public bool CanSetPagination { get; set; }
		public bool CanSetBackgroundImage { get; set; }
		public bool CanSetHighlightedImage { get; set; }
		public bool CanSetInteractivity { get; set; }
		public bool CanSetRowInteractivity { get; set; }
		public bool CanCopyFormat { get; set; }
		public bool CanCopy { get; set; }
		public bool CanShowTextFormatMenuItems { get; set; }
		public bool CanOverridePasteFormat { get; set; }
		public bool CanBringToFrontAndSendToBack { get; set; }
		public bool CanDelete { get; set; }
		public bool CanConvertText { get; set; }
		public bool MultipleControlsSelected { get; set; }
		public bool CanSetSizeBehavior { get; set; }

		/// <summary>
		/// Copies all 14 capability flags from the control, so they can be written back later by
		/// ResetOriginalValues.
		/// </summary>
		public RtiPropertiesFieldControl(LiveData.FieldControl ctrl)
		{
			CanSetPagination = ctrl.CanSetPagination;
			CanSetBackgroundImage = ctrl.CanSetBackgroundImage;
			CanSetHighlightedImage = ctrl.CanSetHighlightedImage;
			CanSetInteractivity = ctrl.CanSetInteractivity;
			CanSetRowInteractivity = ctrl.CanSetRowInteractivity;
			CanCopyFormat = ctrl.CanCopyFormat;
			CanCopy = ctrl.CanCopy;
			CanShowTextFormatMenuItems = ctrl.CanShowTextFormatMenuItems;
			CanOverridePasteFormat = ctrl.CanOverridePasteFormat;
			CanBringToFrontAndSendToBack = ctrl.CanBringToFrontAndSendToBack;
			CanDelete = ctrl.CanDelete;
			CanConvertText = ctrl.CanConvertText;
			MultipleControlsSelected = ctrl.MultipleControlsSelected;
			CanSetSizeBehavior = ctrl.CanSetSizeBehavior;
		}

		/// <summary>
		/// Writes the same 14 flags back to the control. A null control is ignored.
		/// </summary>
		public virtual void ResetOriginalValues(LiveData.FieldControl ctrl)
		{
			if (ctrl == null) return;
			ctrl.CanSetPagination = CanSetPagination;
			ctrl.CanSetBackgroundImage = CanSetBackgroundImage;
			ctrl.CanSetHighlightedImage = CanSetHighlightedImage;
			ctrl.CanSetInteractivity = CanSetInteractivity;
			ctrl.CanSetRowInteractivity = CanSetRowInteractivity;
			ctrl.CanCopyFormat = CanCopyFormat;
			ctrl.CanCopy = CanCopy;
			ctrl.CanShowTextFormatMenuItems = CanShowTextFormatMenuItems;
			ctrl.CanOverridePasteFormat = CanOverridePasteFormat;
			ctrl.CanBringToFrontAndSendToBack = CanBringToFrontAndSendToBack;
			ctrl.CanDelete = CanDelete;
			ctrl.CanConvertText = CanConvertText;
			ctrl.MultipleControlsSelected = MultipleControlsSelected;
			ctrl.CanSetSizeBehavior = CanSetSizeBehavior;
		}

		/// <summary>
		/// For a multi-selection, this turns off eleven flags and turns on three: CanDelete,
		/// CanOverridePasteFormat and MultipleControlsSelected. A null control is ignored.
		/// </summary>
		public virtual void LimitMenuOptions(LiveData.FieldControl ctrl)
		{
			if (ctrl == null) return;

			ctrl.CanSetPagination = false;
			ctrl.CanSetBackgroundImage = false;
			ctrl.CanSetHighlightedImage = false;
			ctrl.CanSetInteractivity = false;
			ctrl.CanSetRowInteractivity = false;
			ctrl.CanCopyFormat = false;
			ctrl.CanCopy = false;
			ctrl.CanShowTextFormatMenuItems = false;
			ctrl.CanBringToFrontAndSendToBack = false;
			ctrl.CanConvertText = false;
			ctrl.CanSetSizeBehavior = false;
			ctrl.CanDelete = true;
			ctrl.CanOverridePasteFormat = true;
			ctrl.MultipleControlsSelected = true;
		}

	}
}
