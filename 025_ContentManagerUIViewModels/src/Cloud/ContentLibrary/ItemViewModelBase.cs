/*
 * Base view model for one library entry: it wraps the server's item response and derives the
 * display name, slash-separated path, download link and selection state from it. Items are
 * compared and hashed by ItemId. Create turns one response into the view models to show: one
 * folder, one item, three table entries (CSV, JSON and RSS), or none for unknown types.
 */
using System.Collections.Generic;
using System.Text;
using ZALVATRO.CloudClient.ContentLibrary;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary
{
    public abstract class ItemViewModelBase : MvvmViewModelBase
    {
        private const string PathDelimiter = "/";

        /// <summary>
        /// Set only for tables, where the format is appended in upper case; for example, "Sales"
        /// with Csv gives "Sales (CSV)". Other items fall back to the response name.
        /// </summary>
        private readonly string _name;
        private bool _isSelected;

        /// <summary>
        /// Parent may be null for the root; a table response without a format is rejected.
        /// </summary>
        protected ItemViewModelBase(ItemResponse item, TableFormat? tableFormat, string downloadPathPrefix, ItemViewModelBase parent)
        {
            OriginalItem = item ?? throw new System.ArgumentNullException("item");
            TableFormat = tableFormat;
            DownloadPathPrefix = downloadPathPrefix;
            Parent = parent;

            if (OriginalItem.ItemType == ZALVATRO.CloudClient.ContentLibrary.ItemType.Table)
            {
                if(tableFormat == null)
                {
                    throw new System.ArgumentException("Table format must be specified.");
                }
                _name = OriginalItem.Name + " (" + tableFormat.Value.ToString().ToUpper() + ")";
            }
        }

        private ItemResponse OriginalItem { get; set; }

        public TableFormat? TableFormat { get; private set; }

        public ItemViewModelBase Parent { get; private set; }

        public string ItemId
        {
            get { return OriginalItem.ItemId; }
        }

        public string Name
        {
            get { return _name ?? OriginalItem.Name; }
        }

        public ItemSubType ItemType
        {
            get { return OriginalItem.ItemSubType; }
        }

        /// <summary>
        /// Builds the path from the ancestors below the root, leaving the root out; the root itself
        /// gives "/". Example: item C in B in A under the root goes "/" → "/C" → "/B/C" → "/A/B/C",
        /// and the loop stops at the ancestor whose Parent is null.
        /// </summary>
        public string FullName
        {
            get
            {
                var sb = new StringBuilder(PathDelimiter);
                if (Parent != null)
                {
                    sb.Append(Name);
                }
                var parent = Parent;
                while (parent != null && parent.Parent != null)
                {
                    sb.Insert(0, PathDelimiter + parent.Name);
                    parent = parent.Parent;
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Prefix from the browse response's library link; when it is null, DownloadPath returns
        /// the bare link path.
        /// </summary>
        private string DownloadPathPrefix { get; set; }

        /// <summary>
        /// Picks the link by item type, and for tables by format. Any other type, or a missing or
        /// blank link, gives null, and an unlisted table format throws NotImplementedException.
        /// </summary>
        public string DownloadPath
        {
            get
            {
                string path = null;

                if (OriginalItem.ItemType == ZALVATRO.CloudClient.ContentLibrary.ItemType.DriveItem)
                {
                    path = OriginalItem.Links?.Download?.Path;
                }
                else if (OriginalItem.ItemType == ZALVATRO.CloudClient.ContentLibrary.ItemType.Playlist)
                {
                    path = OriginalItem.Links?.Json?.Path;
                }
                else if (OriginalItem.ItemType == ZALVATRO.CloudClient.ContentLibrary.ItemType.Table)
                {
                    switch (TableFormat.Value)
                    {
                        case ZALVATRO.CloudClient.ContentLibrary.TableFormat.Csv:
                            path = OriginalItem.Links?.Csv?.Path;
                            break;
                        case ZALVATRO.CloudClient.ContentLibrary.TableFormat.Json:
                            path = OriginalItem.Links?.Json?.Path;
                            break;
                        case ZALVATRO.CloudClient.ContentLibrary.TableFormat.Rss:
                            path = OriginalItem.Links?.Rss?.Path;
                            break;
                        default:
                            throw new System.NotImplementedException($"Download path not supported for {TableFormat.Value}.");
                    }
                }

                if (string.IsNullOrWhiteSpace(path))
                {
                    return null;
                }
                return DownloadPathPrefix + path;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        /// <summary>
        /// Always false here and ignores writes; subclasses may override it.
        /// </summary>
        public virtual bool IsExpanded
        {
            get { return false; }
            set { }
        }

        public bool IsValid
        {
            get { return string.IsNullOrWhiteSpace(ItemId) == false; }
        }

        public override string ToString()
        {
            return $"{Name} ({ItemId})";
        }

        /// <summary>
        /// Hashing by ItemId matches Equals, so the three table entries of one table share a hash
        /// and compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            if (string.IsNullOrWhiteSpace(ItemId))
            {
                return base.GetHashCode();
            }
            return ItemId.GetHashCode();
        }

        /// <summary>
        /// Entries with the same ItemId are equal regardless of type, name or table format;
        /// SelectItemAsync relies on this to match displayed folders against cached ones.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var viewModel = obj as ItemViewModelBase;
            return viewModel != null && string.Equals(this.ItemId, viewModel.ItemId);
        }

        /// <summary>
        /// Returns a new list on each call, and every entry gets the same prefix and parent.
        /// </summary>
        public static IEnumerable<ItemViewModelBase> Create(ItemResponse itemResponse, string downloadPathPrefix, ItemViewModelBase parent)
        {
            var list = new List<ItemViewModelBase>();

            // Unknown item types and subtypes are left out, which gives an empty list.
            if (itemResponse.ItemType == ZALVATRO.CloudClient.ContentLibrary.ItemType.Unknown || itemResponse.ItemSubType == ItemSubType.Unknown)
            {
                // do not support these types
            }
            else if (itemResponse.ItemType == ZALVATRO.CloudClient.ContentLibrary.ItemType.Folder)
            {
                list.Add(new FolderViewModel(itemResponse, parent));
            }
            else if (itemResponse.ItemType == ZALVATRO.CloudClient.ContentLibrary.ItemType.Table)
            {
                // One entry per supported format; they share ItemId but have distinct names and
                // download links.
                list.Add(new ItemViewModel(itemResponse, ZALVATRO.CloudClient.ContentLibrary.TableFormat.Csv, downloadPathPrefix, parent));
                list.Add(new ItemViewModel(itemResponse, ZALVATRO.CloudClient.ContentLibrary.TableFormat.Json, downloadPathPrefix, parent));
                list.Add(new ItemViewModel(itemResponse, ZALVATRO.CloudClient.ContentLibrary.TableFormat.Rss, downloadPathPrefix, parent));
            }
            else
            {
                // Any other known type becomes a single item with no table format.
                list.Add(new ItemViewModel(itemResponse, tableFormat: null, downloadPathPrefix, parent));
            }

            return list;
        }
    }
}
