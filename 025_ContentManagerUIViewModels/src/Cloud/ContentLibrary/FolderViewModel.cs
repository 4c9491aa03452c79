using System;
using System.Collections.ObjectModel;

using ZALVATRO.CloudClient.ContentLibrary;


namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary
{
	/// <summary>
	/// Represents a view model for a content library folder.
	/// </summary>
	public class FolderViewModel : ItemViewModelBase
	{
		private const String RootName = "LIBRARY";

		private Boolean _isExpanded;
		private Boolean _isLoaded;
		private Boolean _hasCildren;

		/// <summary>
		/// Creates a new instance of <see cref="FolderViewModel"/>.
		/// </summary>
		/// <param name="item">The item for which to create a view model for.</param>
		/// <param name="parent">Parent folder's view model. Null if root folder.</param>
		public FolderViewModel(ItemResponse item, ItemViewModelBase parent) :
			base(item, (TableFormat?)null, null, parent)
		{
			// Throws for any item type other than Folder.
			if (item.ItemType != ZALVATRO.CloudClient.ContentLibrary.ItemType.Folder)
			{
				throw new InvalidOperationException("Item must be a folder.");
			}
			Items = new ObservableCollection<ItemViewModelBase>();
			HasChildren = item.HasChildren;
			if (HasChildren)
			{
				// A placeholder child marked with ItemSubType.Unknown gives the tree an expandable
				// entry before the real children are fetched.
				Items.Add(new ItemViewModel(new ItemResponse() { Name = "Loading...", ItemType = default(ItemType), ItemSubType = ItemSubType.Unknown }, (TableFormat?)null, null, this));
			}
		}

		/// <summary>
		/// Creates a new instance of <see cref="FolderViewModel"/>.
		/// </summary>
		/// <param name="folder">The folder for which to create a view model for.</param>
		/// <param name="hasChildren">Indicates if folder has children</param>
		/// <param name="parent">Parent folder's view model. Null if root folder.</param>
		public FolderViewModel(FolderResponse folder, Boolean hasChildren, ItemViewModelBase parent) :
			this(new ItemResponse() { ItemId = folder.FolderId, ItemType = ZALVATRO.CloudClient.ContentLibrary.ItemType.Folder, ItemSubType = ItemSubType.Folder, Name = folder.IsRoot ? RootName : folder.Name, HasChildren = hasChildren }, parent)
		{
		}

		/// <summary>
		/// Gets the items in this folder.
		/// </summary>
		public ObservableCollection<ItemViewModelBase> Items { get; }

		/// <summary>
		/// Gets or sets whether the folder is expanded in the tree view.
		/// </summary>
		public override Boolean IsExpanded
		{
			get { return _isExpanded; }
			set { this.SetProperty(ref _isExpanded, value); }
		}

		/// <summary>
		/// Gets or sets whether the folder has been loaded. If it has not then it shows a loading indicator.
		/// </summary>
		public Boolean IsLoaded
		{
			get { return _isLoaded; }
			set { this.SetProperty(ref _isLoaded, value); }
		}

		/// <summary>
		/// Gets or sets whether the folder has children.
		/// </summary>
		public Boolean HasChildren
		{
			get { return _hasCildren; }
			set { this.SetProperty(ref _hasCildren, value); }
		}
	}
}
