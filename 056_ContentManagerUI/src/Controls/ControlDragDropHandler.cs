/*
 * Starts a drag-and-drop once the mouse, pressed on a parent control, moves past the system drag
 * threshold. RegisterMouseDown must come first: it stores the data and the threshold box, and
 * hooks the parent's MouseMove and MouseUp plus the owner form's QueryContinueDrag. A mouse up, or
 * leaving the owner form during the drag, calls Clear, which unhooks everything, resets the state
 * and raises Cleared.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace ContentManager.UI.Controls;


public class ControlDragDropHandler
{
	public ControlDragDropHandler( Form owner )
	{
		this.Owner = owner;
	}

	private Form Owner { get; }

	private object? CurrentData { get; set; }

	public Control? CurrentParent { get; private set; }

	public MouseEventArgs? CurrentMouseEvent { get; private set; }

	Rectangle _dragBoxFromMouseDown = Rectangle.Empty;

	Point _screenOffset = Point.Empty;

	DragDropEffects _effectsIfStartDragDrop;

	/// <summary>
	/// The threshold box is centred on the press point; with a 4x4 DragSize and a press at (100,
	/// 50) it covers x 98 to 101 and y 48 to 51, and the drag starts once a move lands outside it.
	/// </summary>
	public void RegisterMouseDown(
		MouseEventArgs e,
		object data,
		DragDropEffects effectsIfStartDragDrop,
		Control parent )
	{
		// Remember the point where the mouse down occurred. The DragSize indicates
		// the size that the mouse can move before a drag event should be started.
		Size dragSize = SystemInformation.DragSize;

		// Create a rectangle using the DragSize, with the mouse position being
		// at the center of the rectangle.
		_dragBoxFromMouseDown = new Rectangle(
			new Point(
				x: e.Location.X - ( dragSize.Width / 2 ),
				y: e.Location.Y - ( dragSize.Height / 2 )
			),
			dragSize
		);

		this.CurrentData = data;
		this.CurrentParent = parent;
		this.CurrentMouseEvent = e;

		this.CurrentParent.MouseMove += this.CurrentParent_MouseMove;
		this.CurrentParent.MouseUp += this.CurrentParent_MouseUp;
		this.Owner.QueryContinueDrag += this.CurrentParent_QueryContinueDrag;

		_effectsIfStartDragDrop = effectsIfStartDragDrop;
	}

	private void CurrentParent_QueryContinueDrag( object? sender, QueryContinueDragEventArgs e )
	{
		// DesktopBounds is in desktop coordinates, so the working-area origin captured when the
		// drag started is subtracted from the screen mouse position; once the pointer is outside
		// the owner form the drag is cancelled and the state cleared.
		if (
			( Control.MousePosition.X - _screenOffset.X ) < this.Owner.DesktopBounds.Left ||
			( Control.MousePosition.X - _screenOffset.X ) > this.Owner.DesktopBounds.Right ||
			( Control.MousePosition.Y - _screenOffset.Y ) < this.Owner.DesktopBounds.Top ||
			( Control.MousePosition.Y - _screenOffset.Y ) > this.Owner.DesktopBounds.Bottom )
		{
			e.Action = DragAction.Cancel;
			this.Clear();
		}
	}

	private void CurrentParent_MouseMove( object? sender, MouseEventArgs e )
	{
		if (
			( ( e.Button & MouseButtons.Left ) == MouseButtons.Left ) ||
			( ( e.Button & MouseButtons.Right ) == MouseButtons.Right ) )
		{
			// If the mouse moves outside the rectangle, start the drag.
			if ( ( _dragBoxFromMouseDown != Rectangle.Empty ) &&
				!_dragBoxFromMouseDown.Contains( e.X, e.Y ) )
			{
				_screenOffset = SystemInformation.WorkingArea.Location;
				// Unhooked before DoDragDrop so further moves during the blocking drag loop cannot
				// start a second drag.
				this.CurrentParent!.MouseMove -= this.CurrentParent_MouseMove;
				this.Owner.DoDragDrop( this.CurrentData, _effectsIfStartDragDrop );
			}
		}
	}

	private void CurrentParent_MouseUp( object? sender, MouseEventArgs e )
	{
		this.Clear();
	}

	public void Clear()
	{
		if ( this.CurrentParent != null )
		{
			this.CurrentParent.MouseMove -= this.CurrentParent_MouseMove;
			this.CurrentParent.MouseUp -= this.CurrentParent_MouseUp;
			this.Owner.QueryContinueDrag -= this.CurrentParent_QueryContinueDrag;
		}
		// Cleared is raised even when nothing was registered.
		this.CurrentParent = null;
		_dragBoxFromMouseDown = Rectangle.Empty;
		this.CurrentData = null;
		this.CurrentMouseEvent = null;
		_screenOffset = Point.Empty;

		this.OnCleared( EventArgs.Empty );
	}

	public event EventHandler? Cleared;

	protected virtual void OnCleared( EventArgs e )
	{
		this.Cleared?.Invoke( this, e );
	}
}
