/*
 * Builds a browsable tree of content for a picker and tracks which entry in it is selected. Find
 * starts a background task that collects two kinds of entries: categories in which the current
 * user may create a subcategory or content, and content the user may view. These are filtered by
 * FilteredContent and ContentTypes and hung under a made-up "Root" category. The finished root
 * item is then added to Items on the UI thread. Selection changes and double-clicks are passed on
 * to listeners through two events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Shared;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Threading;
using static Logging;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
	public class ContentBrowseViewModel : MvvmViewModelBase, IContentBrowseSelection
	{
		// ----- Fields -------------------------------------------------------

		private readonly IDataLookupHelper _dataHelper;
		/// <summary>
		/// Bound by the view; it is only changed through UpdateContentTreeUI, which FindAsync posts
		/// to the UI thread.
		/// </summary>
		private readonly ObservableCollection<ContentBrowseItemBase> _items = new ObservableCollection<ContentBrowseItemBase>();
		private ContentBrowseItemBase _selectedItem;
		/// <summary>
		/// Type filter copied from the constructor; when it is empty, FindAsync accepts content of
		/// every type.
		/// </summary>
		private readonly List<Type> _contentTypes = new List<Type>();
		private readonly IContentCreator _contentCreator;

		// ----- Properties ---------------------------------------------------

		///<summary>
		/// Returns/sets the <see cref="BaseLevel.UniqueId"/> of a content item that is left out
		/// of the browse tree. <see cref="Guid.Empty"/> leaves out none.
		///</summary>
		public Guid FilteredContent { get; set; } = Guid.Empty;

		// ----- Methods ------------------------------------------------------

		///<summary>
		/// Creates a ContentBrowseViewModel instance that uses the supplied data helper to access
		/// content.
		///</summary>
		public ContentBrowseViewModel( IDataLookupHelper dataHelper, IEnumerable<Type> contentTypes, IContentCreator contentCreator )
		{
			_dataHelper       	      = dataHelper;
			_contentTypes.AddRange( contentTypes );
			// contentCreator must not be null; it is passed on to the root CategoryBrowseItem that
			// FindAsync builds.
			_contentCreator            = contentCreator ?? throw new ArgumentNullException( "contentCreator" );
			_selectedItem         	   = null;
			InitialSelectedItemId   = Guid.Empty;
		}

		public ContentBrowseItemBase SelectedItem
		{
			get
			{
				return _selectedItem;
			}
			set
			{
				// Only a real change runs the body, so SelectedItemChanged fires once for each new
				// value.
				if( value != _selectedItem )
				{
					// Clearing the selection turns off the old item's IsSelected flag; setting a
					// non-null value leaves the old item's flag alone here.
					if( value == null )
						_selectedItem.IsSelected    = false;

					_selectedItem               = value;
					OnSelectedItemChanged( );
				}
			}
		}

		public Guid InitialSelectedItemId { get; set; }

		public bool IsDragAllowed { get; set; }

		public IEnumerable<Type> ContentTypes
		{
			get
			{
				return _contentTypes;
			}
		}

		/// <summary>
		/// Returns at once; the tree shows up later, when the background work posts it to the UI
		/// thread. Errors there are logged, not thrown to the caller.
		/// </summary>
		public void Find( )
		{
			System.Threading.Tasks.Task.Factory.StartNew(
					( ) => FindAsync( )
				);
		}

		/// <summary>
		/// Only ContentBrowseItem instances qualify; any other object, null included, gives false.
		/// </summary>
		public static bool IsDraggableItem( object item )
		{
			return item is ContentBrowseItem;
		}

		private void FindAsync( )
		{
			try
			{
				List<ContentBrowseItemBase>     newRootItems = new List<ContentBrowseItemBase>( );
				var							    levelItems   = _dataHelper.FindContentCategoryItems( );
				// A category is kept if the user may create either a subcategory or content in it.
				var                             filteredCategories 
				                                             = levelItems.Where( x => PermissionsManager.CanCreateContentCategory( _dataHelper.User, x, _dataHelper ) || PermissionsManager.CanCreateContent( _dataHelper.User, x, _dataHelper ) );
				// Ids of the permitted categories, handed to the root ContentTreeItem together
				// with a predicate that accepts everything.
				var                             idSet        = new HashSet<Guid>( filteredCategories.Select( x => x.UniqueId ) );
				// Made-up parent, not fetched from the data helper, that holds every approved item
				// at the top level.
				var                             rootContent  = new ContentCategory( )
				                                                {
				                                                    Name = "Root"
				                                                };
				var                             contentTree = new ContentTreeItem( rootContent, c => true, idSet );
				// Content the user may view, plus the permitted categories, forms the candidate
				// set.
				var                             contentItems = _dataHelper.FindContentItems( )
				                                                          .Where( x => PermissionsManager.CanViewContent( _dataHelper.User, x, _dataHelper ) )
				                                                          .Concat( filteredCategories );
				// Example: with FilteredContent set to one item's UniqueId and ContentTypes empty,
				// only that item is dropped. If ContentTypes holds one type, only items whose
				// exact runtime type is that type remain, because GetType does not match
				// subclasses.
				var                             approvedContentItems = _dataHelper.FindApprovedFilteredContentItems( contentItems, c => c.UniqueId != FilteredContent && ( !ContentTypes.Any( ) || ContentTypes.Contains( c.GetType( ) ) ) );

				foreach( var approvedContentItem in approvedContentItems )
					contentTree.Children.Add( approvedContentItem );

				// Expanded so that the first level is visible as soon as the tree appears.
				CategoryBrowseItem rootCatItem = new CategoryBrowseItem( contentTree, _contentTypes, this, _dataHelper, null, _contentCreator )
				{
				    IsExpanded = true
				};

				// The bound collection has to be changed on the dispatcher thread;
				// CheckBeginInvokeOnUI runs the action at once when already on that thread and
				// queues it otherwise.
				DispatcherHelper.CheckBeginInvokeOnUI(
					( ) =>
					{
						UpdateContentTreeUI( new List<ContentBrowseItemBase>( ) { rootCatItem } );
					}
				);
			}
			catch( Exception ex )
			{
				// Log unexpected exceptions.
				Logger.Error( "Unexpected exception in FindAsync.", ex );
			}
		}

		private void UpdateContentTreeUI( List<ContentBrowseItemBase> rootItems )
		{
			// Adds the new roots without clearing the entries already present.
			foreach( ContentBrowseItemBase child in rootItems )
				_items.Add( child );
		}

		public ObservableCollection<ContentBrowseItemBase> Items
		{
			get
			{
				return _items;
			}
		}

		public event EventHandler SelectedItemDoubleClicked;

		public void NotifyDoubleClickSelection( )
		{
			// Carries no data, so handlers read SelectedItem to learn what was double-clicked.
			SelectedItemDoubleClicked?.Invoke( this, EventArgs.Empty );
		}

		public event EventHandler SelectedItemChanged;

		private void OnSelectedItemChanged( )
		{
			SelectedItemChanged?.Invoke( this, EventArgs.Empty );
		}
	}
}
