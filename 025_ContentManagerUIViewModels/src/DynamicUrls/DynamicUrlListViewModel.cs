/*
 * Holds an ordered, editable list of DynamicUrl values for a list editor. Each URL is wrapped in
 * an item made by ItemFactory and kept in a BindingList. SelectedIndex decides which of the edit,
 * delete and move commands may run, and IsReadOnly disables every command. Adding and editing send
 * a DynamicUrlListBrowseUrlMessage holding a configured UrlBrowseViewModel and act only if a
 * recipient set its Result. Urls clones values both on the way in and on the way out, and the
 * Item* events report changes with their index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
	public class DynamicUrlListViewModel : MvvmViewModelBase, INotifyPropertyChanging
	{
		/// <summary>
		/// Types passed to each UrlBrowseViewModel for content browsing; refilled by the
		/// BrowseContentTypes setter.
		/// </summary>
		private readonly List<Type>                                     _browseContentTypes = new List<Type>( );
		private readonly string                                         _zalvatroCloudServerUrl;
		private readonly BindingList<DynamicUrlListEditorItem>          _items
		                                                                        = new BindingList<DynamicUrlListEditorItem>( );
		/// <summary>
		/// -1 means nothing is selected; the value is stored as given.
		/// </summary>
		private int                                                     _selectedIndex      = -1;
		/// <summary>
		/// While true, the SelectedIndex setter drops writes, so a bound list control cannot push a
		/// selection while MoveItem rearranges rows.
		/// </summary>
		private bool                                                    _isBufferingSelectedIndex;
		private readonly IContentCreator                                _contentCreator;


		public DeploymentBehavior DefaultDeploymentBehavior { get; set; }  = DeploymentBehavior.Cache;

		public  string FileDialogFilter { get; set; } = string.Empty;

		public bool AllowAllMethods { get; set; } = true;

		public DynamicUrlListViewModel( IPlayerContext context, string zalvatroCloudServerUrl, IContentCreator contentCreator )
		{
			Context           = context;
			_zalvatroCloudServerUrl = zalvatroCloudServerUrl;
			_contentCreator    = contentCreator ?? throw new ArgumentNullException( "contentCreator" );
			// The default factory ignores its second argument and ties every item to this
			// instance. Callers may replace ItemFactory; only items created afterwards use the new
			// one.
			ItemFactory       = ( url, ctx ) => new DynamicUrlListEditorItem( url, this );

			// Each command pairs an action with a Get* predicate that reads the matching Can*
			// property, so NotifyCanExecuteChanged must run whenever those inputs change.
			_addItemCommand        = new RelayCommand( AddItem, GetCanAddItem );
			_editSelectedItemCommand    = new RelayCommand( EditSelectedItem, GetCanEditSelectedItem );
			_deleteSelectedItemCommand   = new RelayCommand( DeleteSelectedItem, GetCanDeleteSelectedItem );
			_moveSelectedItemUpCommand      = new RelayCommand( MoveSelectedItemUp, GetCanMoveSelectedItemUp );
			_moveSelectedItemDownCommand    = new RelayCommand( MoveSelectedItemDown, GetCanMoveSelectedItemDown );
		}

		private void BeginBufferingSelectedIndex()
		{
			// Stops per-change notifications so that the remove and insert in MoveItem do not
			// reach bound controls one at a time.
			_items.RaiseListChangedEvents = false;
			_isBufferingSelectedIndex = true;
		}

		private void EndBufferingSelectedIndex()
		{
			_items.RaiseListChangedEvents = true;
			// A single reset after buffering lets bound controls reread the whole list in its new
			// order.
			_items.ResetBindings( );
			_isBufferingSelectedIndex = false;
		}

		public IPlayerContext Context { get; }

		private bool _isReadOnly;

		public virtual bool IsReadOnly
		{
			get
			{
				return _isReadOnly;
			}
			set
			{
				if( _isReadOnly != value )
				{
					_isReadOnly   = value;

					// Every Can* value depends on IsReadOnly, so all of them, and the commands'
					// can-execute state, are refreshed together.
					OnPropertyChanged( nameof( IsReadOnly ) );
					OnPropertyChanged( CanAddItemPropertyName );
					OnPropertyChanged( CanEditSelectedItemPropertyName );
					OnPropertyChanged( CanDeleteSelectedItemPropertyName );
					OnPropertyChanged( CanMoveSelectedItemUpPropertyName );
					OnPropertyChanged( CanMoveSelectedItemDownPropertyName );

					NotifyCanExecuteChanged( );
				}
			}
		}

		public const string ShowMoveButtonsPropertyName = "ShowMoveButtons";
		private bool _showMoveButtons;
		
		public bool ShowMoveButtons
		{
			get
			{
				return _showMoveButtons;
			}
			set
			{
				SetProperty( ref _showMoveButtons, value, ShowMoveButtonsPropertyName );
			}
		}

		public void RaiseItemChanged( DynamicUrlListEditorItem item )
		{
			// Search by reference; an item that is not in this list gives -1 and is only logged.
			int itemIndex   = IndexOf( item );

			if( itemIndex < 0 )
			{
				Logging.Logger.ErrorFormat(
						"DynamicUrlListViewModel: item with URL \"{0}\" not found in floor image list. Ignoring image.",
						item.Url
					);
				return;
			}

			// ResetItem makes bound views redraw this row, for example after the item's display
			// text changed.
			_items.ResetItem( itemIndex );

			OnItemChanged( FieldEventArgs.Create( itemIndex ) );
		}

		// Note: Made automatic because a previous custom way of implementing was breaking WPF bindings
		public bool ShowFolderButton { get; set; }

		public bool HideDeploymentBehavior { get; set; }

		public bool HideDoNotCache { get; set; }

		public bool CanSelectContentItems { get; set; }

		///<summary>
		/// A list of valid extensions in case only certain files are allowed to be selected.
		/// Not used in browsing.
		///</summary>
		public IEnumerable<string> ValidExtensions { get; set; }

		public IEnumerable<Type> BrowseContentTypes
		{
			get
			{
				return _browseContentTypes;
			}
			set
			{
				// Copies the sequence; null leaves the list empty, and later changes to the passed
				// sequence are not seen here.
				_browseContentTypes.Clear( );

				if( value != null )
					_browseContentTypes.AddRange( value );
			}
		}

		public DynamicUrlListEditorOrientation Orientation { get; set; }

		public IEnumerable<DynamicUrlListEditorItem> Items
		{
			get
			{
				return _items;
			}
		}

		public int IndexOf( DynamicUrlListEditorItem item )
		{
			return _items.IndexOf( item );
		}

		public DynamicUrlListEditorItem ItemAt( int index )
		{
			return _items[index];
		}

		private void SetItemAt( int index, DynamicUrlListEditorItem newItem )
		{
			DynamicUrlListEditorItem oldItem = _items[index];

			// The old item is disposed only after it has left the list; putting back the same
			// instance disposes nothing.
			if( oldItem != newItem )
			{
				_items[index] = newItem;
				oldItem.Dispose( );
			}
		}

		public Func<DynamicUrl, DynamicUrlListViewModel, DynamicUrlListEditorItem> ItemFactory { get; set; }

		public int SelectedIndex
		{
			get
			{
				return _selectedIndex;
			}
			set
			{
				// Writes are dropped during buffering, and an equal value raises nothing.
				if (_isBufferingSelectedIndex) return;
				if( _selectedIndex == value )
					return;

				// PropertyChanging goes out before the value is stored and PropertyChanged after
				// it, so listeners can see both the old and the new index.
				BeforeSelectedIndexChange( );
				CoerceSelectedIndex( value );
				AfterSelectedIndexChange( );
			}
		}

		private void BeforeSelectedIndexChange( )
		{
			RaisePropertyChanging( SelectedIndexPropertyName );
		}

		private void CoerceSelectedIndex( int value )
		{
			_selectedIndex = value;
		}

		private void AfterSelectedIndexChange( )
		{
			OnPropertyChanged( SelectedIndexPropertyName );
			OnPropertyChanged( CanEditSelectedItemPropertyName );
			OnPropertyChanged( CanDeleteSelectedItemPropertyName );
			OnPropertyChanged( CanMoveSelectedItemUpPropertyName );
			OnPropertyChanged( CanMoveSelectedItemDownPropertyName );

			NotifyCanExecuteChanged( );
		}

		public const string SelectedIndexPropertyName            = "SelectedIndex";
		public const string CanDeleteSelectedItemPropertyName    = "CanDeleteSelectedItem";
		private readonly IRelayCommand _deleteSelectedItemCommand;

		public IRelayCommand DeleteSelectedItemCommand
		{
			get
			{
				return _deleteSelectedItemCommand;
			}
		}

		public bool GetCanDeleteSelectedItem( )
		{
			return CanDeleteSelectedItem;
		}

		public bool CanDeleteSelectedItem
		{
			get
			{
				return !IsReadOnly && SelectedIndex >= 0;
			}
		}

		/// <summary>
		/// After removing the last row the selection moves to the new last row; when the list
		/// becomes empty the selection is cleared to -1.
		/// </summary>
		private void DeleteSelectedItem( )
		{
			if( !CanDeleteSelectedItem )
				return;

			// The index is taken before the query event, so handlers and ItemDeleted get the
			// position as it was.
			int indexToRemove = SelectedIndex;

			// Any QueryItemDelete handler that sets Cancel stops the delete; with no handlers it
			// goes ahead.
			if( !DidUserAcceptDeleteRequest( indexToRemove ) )
				return;

			DynamicUrlListEditorItem itemToRemove = _items[indexToRemove];

			_items.RemoveAt( indexToRemove );
			// Disposed only after removal, so the list never holds a disposed item.
			itemToRemove.Dispose( );

			// Example: with 3 items and index 2 selected, Count is 2 after removal, so the
			// selection moves to 1. With one item, newIndex becomes -1. Removing an earlier row
			// leaves the index as it is, so it now points at the row that followed.
			if( indexToRemove >= _items.Count )
			{
				int newIndex = _items.Count - 1;

				SelectedIndex   = newIndex;
			}

			// ItemDeleted reports the removed position, after the selection has been adjusted.
			OnItemDeleted( FieldEventArgs.Create( indexToRemove ) );
		}

		public const string CanMoveSelectedItemUpPropertyName    = "CanMoveSelectedItemUp";
		private readonly IRelayCommand _moveSelectedItemUpCommand;

		public IRelayCommand MoveSelectedItemUpCommand
		{
			get
			{
				return _moveSelectedItemUpCommand;
			}
		}

		public bool GetCanMoveSelectedItemUp( )
		{
			return CanMoveSelectedItemUp;
		}

		public bool CanMoveSelectedItemUp
		{
			get
			{
				// Row 0, or no selection at all, cannot move up.
				return !IsReadOnly && SelectedIndex > 0;
			}
		}

		private void MoveSelectedItemUp( )
		{
			if( CanMoveSelectedItemUp )
				MoveItem( SelectedIndex, SelectedIndex - 1 );
		}

		public const string CanMoveSelectedItemDownPropertyName  = "CanMoveSelectedItemDown";
		private readonly IRelayCommand _moveSelectedItemDownCommand;

		public IRelayCommand MoveSelectedItemDownCommand
		{
			get
			{
				return _moveSelectedItemDownCommand;
			}
		}

		public bool GetCanMoveSelectedItemDown( )
		{
			return CanMoveSelectedItemDown;
		}

		public bool CanMoveSelectedItemDown
		{
			get
			{
				// Example: with 3 items, index 1 can move down (1 < 2) but index 2 cannot.
				return !IsReadOnly && SelectedIndex >= 0 && SelectedIndex < _items.Count - 1;
			}
		}

		private void MoveSelectedItemDown( )
		{
			if( CanMoveSelectedItemDown )
				MoveItem( SelectedIndex, SelectedIndex + 1 );
		}

		private void MoveItem( int oldIndex, int newIndex )
		{
			// PropertyChanging is raised before buffering starts; writes to SelectedIndex from
			// bound controls are ignored during the rearrangement.
			BeforeSelectedIndexChange( );
			BeginBufferingSelectedIndex();

			DynamicUrlListEditorItem itemToMove = _items[oldIndex];

			// Example: for A,B,C with C selected, moving up calls MoveItem(2,1). Removing gives
			// A,B, inserting at 1 gives A,C,B, and the selection becomes 1, still on C.
			_items.RemoveAt( oldIndex );
			_items.Insert( newIndex, itemToMove );

			EndBufferingSelectedIndex();
			// Raised after the reset, so handlers see the final order; the index store and
			// PropertyChanged follow.
			OnItemMoved( new DynamicUrlListEditorItemMovedEventArgs( oldIndex, newIndex ) );

			// Stores directly, bypassing the setter's equality check and buffering guard, so the
			// after-change notifications always run.
			CoerceSelectedIndex( newIndex );

			AfterSelectedIndexChange( );
		}

		private UrlBrowseViewModel CreateUrlBrowseViewModel( DynamicUrl url )
		{
			// Copies this list's display options onto the browse view model; CanSelectContentItems
			// controls IsContentBrowseVisible.
			UrlBrowseViewModel viewModel   = new UrlBrowseViewModel( Context, BrowseContentTypes, _zalvatroCloudServerUrl, _contentCreator )
			                                 {
			                                     AllowAllMethods             = AllowAllMethods,
			                                     HideDeploymentBehavior   = HideDeploymentBehavior,
			                                     HideDoNotCache           = HideDoNotCache,
			                                     IsContentBrowseVisible   = CanSelectContentItems,
			                                     FileDialogFilter         = FileDialogFilter,
			                                     ShowFolderBrowseButton   = ShowFolderButton,
			                                     ValidExtensions          = ValidExtensions
			                                 };
			// Loads the given URL so the browse dialog opens on it.
			viewModel.SetDynamicUrl( url );

			return viewModel;
		}

		public const string CanEditSelectedItemPropertyName      = "CanEditSelectedItem";
		private readonly IRelayCommand _editSelectedItemCommand;

		public IRelayCommand EditSelectedItemCommand
		{
			get
			{
				return _editSelectedItemCommand;
			}
		}

		public bool GetCanEditSelectedItem( )
		{
			return CanEditSelectedItem;
		}

		public bool CanEditSelectedItem
		{
			get
			{
				return !IsReadOnly && SelectedIndex >= 0;
			}
		}

		private void EditSelectedItem( )
		{
			if( CanEditSelectedItem )
			{
				int itemIndex            = SelectedIndex;
				DynamicUrlListBrowseUrlMessage message   = new DynamicUrlListBrowseUrlMessage( CreateUrlBrowseViewModel( ItemAt( itemIndex ).Url ) );
				// Result is read right after Send returns, so a recipient must fill it during
				// delivery; null means cancelled and leaves the list untouched.
				Messenger.Send( message );

				if( message.Result != null )
				{
					// The edit replaces the row with a new item rather than changing the old one,
					// and SetItemAt disposes the old one.
					var item   = ItemFactory( message.Result, this );
					SetItemAt( itemIndex, item );
					OnItemChanged( FieldEventArgs.Create( itemIndex ) );
				}
			}
		}

		public const string CanAddItemPropertyName               = "CanAddItem";
		private readonly IRelayCommand _addItemCommand;

		public IRelayCommand AddItemCommand
		{
			get
			{
				return _addItemCommand;
			}
		}

		public bool GetCanAddItem( )
		{
			return CanAddItem;
		}

		public bool CanAddItem
		{
			get
			{
				return !IsReadOnly;
			}
		}

		private void AddItem( )
		{
			// The new URL starts with DefaultDeploymentBehavior and default values everywhere
			// else.
			DynamicUrlListBrowseUrlMessage message   = new DynamicUrlListBrowseUrlMessage( CreateUrlBrowseViewModel( new DynamicUrl
			                                                                                                         {
			                                                                                                             DeploymentBehavior = DefaultDeploymentBehavior
			                                                                                                         } ) );
			Messenger.Send( message );

			if( message.Result != null )
			{
				_items.Add( ItemFactory( message.Result, this ) );
				OnItemAdded( EventArgs.Empty );

				// The new row becomes selected, which also refreshes the can-execute state.
				SelectedIndex   = _items.Count - 1;
			}
		}

		public const string ItemsPropertyName                    = "Items";

		public IEnumerable<DynamicUrl> Urls
		{
			get
			{
				// Returns clones in a new list, so callers cannot change the stored URLs through
				// it.
				return Items.Select( item => (DynamicUrl)item.Url.Clone( ) ).ToList( );
			}
			set
			{
				// Existing rows are replaced by new items from ItemFactory; null input leaves an
				// empty list.
				_items.Clear( );

				if( value != null )
				{
					foreach( DynamicUrl url in value )
					{
						var clonedUrl   = (DynamicUrl)url.Clone( );
						_items.Add( ItemFactory( clonedUrl, this ) );
					}
				}

				// Selects the first row if there is one; if SelectedIndex already had that value,
				// no selection notification is raised.
				SelectedIndex   = _items.Count > 0 ? 0 : -1;
				OnPropertyChanged( ItemsPropertyName );
			}
		}

		private void NotifyCanExecuteChanged( )
		{
			// Buttons bound to the commands re-query CanExecute, which reads the current
			// IsReadOnly and selection.
			AddItemCommand.NotifyCanExecuteChanged( );
			EditSelectedItemCommand.NotifyCanExecuteChanged( );
			DeleteSelectedItemCommand.NotifyCanExecuteChanged( );
			MoveSelectedItemUpCommand.NotifyCanExecuteChanged( );
			MoveSelectedItemDownCommand.NotifyCanExecuteChanged( );
		}


		public event EventHandler ItemAdded;

		protected virtual void OnItemAdded( EventArgs e )
		{
			ItemAdded?.Invoke( this, e );
		}

		public event EventHandler<DynamicUrlListEditorQueryItemDeleteEventArgs> QueryItemDelete;

		protected virtual void OnQueryItemDelete( DynamicUrlListEditorQueryItemDeleteEventArgs e )
		{
			QueryItemDelete?.Invoke( this, e );
		}

		private bool DidUserAcceptDeleteRequest( int itemIndex )
		{
			// The args start with Cancel false; it becomes true only if a handler sets it.
			DynamicUrlListEditorQueryItemDeleteEventArgs eventArgs   = new DynamicUrlListEditorQueryItemDeleteEventArgs( itemIndex );
			OnQueryItemDelete( eventArgs );

			return !eventArgs.Cancel;
		}

		public event EventHandler<FieldEventArgs<int>> ItemDeleted;

		protected virtual void OnItemDeleted( FieldEventArgs<int> e )
		{
			ItemDeleted?.Invoke( this, e );
		}

		public event EventHandler<FieldEventArgs<int>> ItemChanged;

		protected virtual void OnItemChanged( FieldEventArgs<int> e )
		{
			ItemChanged?.Invoke( this, e );
		}

		public event EventHandler<DynamicUrlListEditorItemMovedEventArgs> ItemMoved;

		private void RaisePropertyChanging( string propertyName )
		{
			OnPropertyChanging( new PropertyChangingEventArgs( propertyName ) );
		}

		protected virtual void OnItemMoved( DynamicUrlListEditorItemMovedEventArgs e )
		{
			ItemMoved?.Invoke( this, e );
		}
	}
}
