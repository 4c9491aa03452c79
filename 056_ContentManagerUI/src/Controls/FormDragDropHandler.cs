/*
 * Turns files dropped on registered controls into one notification per file. Register enables
 * dropping and hooks DragEnter, which is only forwarded so subscribers can set the effect, and
 * DragDrop, which proceeds only when that effect is not None. File lists and Outlook attachments
 * are reduced to existing files, with folders walked recursively. Each file is either raised at
 * once through DragDrop or, when asynchronous, stored under a key posted to the owner's window,
 * which then fetches it with DroppedFile and releases it with RemoveDroppedFile.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using ContentManager.UI.Settings;
using ContentManager.Util;
using ContentManager.UI.Utilities;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Controls;

/// <summary>
/// A drop class based on the canonical drop class design.
/// </summary>
public class FormDragDropHandler
{
	public static readonly int WM_FORMDRAGDROPHANDLER = 33168;

	readonly Control _owner;
	public Control Owner => _owner;

	readonly Dictionary<int, DroppedFileCoordinates> _droppedFiles = new Dictionary<int, DroppedFileCoordinates>();

	public DroppedFileCoordinates DroppedFile( int key )
	{
		// Throws KeyNotFoundException for a key never stored or already removed.
		return _droppedFiles[key];
	}

	protected int _droppedFileKey = 1;

	protected virtual int AddDroppedFile( DroppedFile df, int x, int y )
	{
		// Pre-incremented from 1, so the first stored file gets key 2 and each later file the next
		// integer.
		_droppedFileKey++;
		_droppedFiles.Add( _droppedFileKey, new DroppedFileCoordinates( df, x, y ) );
		return _droppedFileKey;
	}

	public virtual void RemoveDroppedFile( int key)
	{
		if ( _droppedFiles.ContainsKey( key ) )
		{
			var df = _droppedFiles[key];
			if ( df.File.IsOutlookAttachment && File.Exists( df.File.Path ) )
			{
				// Only files flagged as Outlook attachments are deleted on release; ordinary
				// dropped files are left on disk.
				File.Delete( df.File.Path );
			}
			_droppedFiles.Remove( key );
		}
	}

	bool _isAsynchronous = true;
	public bool IsAsynchronous
	{
		get { return _isAsynchronous; }
		set { _isAsynchronous = value; }
	}

	public FormDragDropHandler( Control owner )
	{
		_owner = owner;
	}

	public void Register( Control c )
	{
		c.AllowDrop = true;
		c.DragEnter += this.RegisteredControl_DragEnter;
		c.DragDrop += this.RegisteredControl_DragDrop;
	}

	protected virtual void PostDragDropMessage(int key)
	{
		// The key travels as the message's wParam; without a window handle nothing is posted.
		if ( this.Owner.IsHandleCreated )
		{
			ContentManager.Util.PInvoke.PostMessage( this.Owner.Handle, FormDragDropHandler.WM_FORMDRAGDROPHANDLER, new IntPtr( key ), IntPtr.Zero );
		}
	}

	public event EventHandler<DroppedFileEventArgs>? DragDrop;

	protected virtual void OnDragDrop( object? sender, DragEventArgs e )
	{
		// Every file from one drop shares the drop's screen X and Y.
		if ( e.Data!.GetDataPresent( System.Windows.Forms.DataFormats.FileDrop ) )
		{
			// If we have the FileDrop format in the output data, that's nice and easy.
			this.ProcessDroppedFiles( sender, e.Data.GetData( System.Windows.Forms.DataFormats.FileDrop ) as string[], e.X, e.Y );
		}
		else if ( UiUtil.IsOutlookAttachment( e ) )
		{
			// But if its not, we *might* be able to get out the original temp file from Outlook and use that
			string? file = UiUtil.FileFromOutlookAttachment( e );
			// An attachment that yields no existing file is dropped without any notification.
			if ( !string.IsNullOrEmpty( file ) && File.Exists( file ) )
			{
				this.ProcessDroppedFile( sender, new DroppedFile( Path: file, IsOutlookAttachment: true ), e.X, e.Y );
			}
		}
	}

	private void ProcessDroppedFiles( object? sender, string[]? paths, int x, int y )
	{
		if ( paths != null )
		{
			foreach ( string file in paths )
			{
				this.ProcessDroppedFile( sender, new DroppedFile( Path: file, IsOutlookAttachment: false ), x, y );
			}
		}
	}

	private void ProcessDroppedFile( object? sender, DroppedFile df, int x, int y )
	{
		string? path = df.Path;
		if ( !string.IsNullOrEmpty( path ) )
		{
			// Folders are walked recursively through ProcessDroppedFiles, but only their top-level
			// entries are listed at each step; paths that don't exist are skipped.
			if ( Directory.Exists( path ) )
			{
				this.ProcessDroppedFiles( sender, Directory.GetFileSystemEntries( path ), x, y );
			}
			else if ( File.Exists( path ) )
			{
				if ( this.IsAsynchronous )
				{
					// Stored before posting, so the key is already resolvable when the owner
					// handles the message.
					int key = this.AddDroppedFile( df, x, y );
					this.PostDragDropMessage( key );
				}
				else
				{
					this.DragDrop?.Invoke( sender, new DroppedFileEventArgs( df ) );
				}
			}
		}
	}

	protected virtual void RegisteredControl_DragDrop( object? sender, DragEventArgs e )
	{
		if ( !DragDropEffects.None.Equals( e.Effect ) )
		{
			OnDragDrop( sender, e );
		}
	}

	public event DragEventHandler? DragEnter;

	protected virtual void OnDragEnter( object? sender, DragEventArgs e )
	{
		this.DragEnter?.Invoke( sender, e );
	}

	protected virtual void RegisteredControl_DragEnter( object? sender, DragEventArgs e )
	{
		this.OnDragEnter( sender, e );
	}
}
