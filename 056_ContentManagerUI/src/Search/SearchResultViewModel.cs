/*
 * Turns a found level into a row for the search results grid, with a display name, a type label, a
 * location and a delete flag. The static CreateInstance is the only way to build an instance,
 * since the constructor is private. It branches on the runtime type of the level. Scheduled items
 * take their name from the scheduled content and their location from the parent channel or
 * playlist, company items take theirs from their parent, and repository content and template
 * categories are placed in "Repository". Unrecognised level types throw, and scheduled items
 * without content yield null.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace ContentManager.UI.Search
{
    /// <summary>
    /// This is the SearchResultViewModel.  For the search results datagrid.
    /// </summary>
    public class SearchResultViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the SearchResultViewModel class.
        /// </summary>
        /// <param name="searchResult">The searchResult item.</param>
        /// <param name="searchResultName">The name of the item.</param>
        /// <param name="location">The parent of the item.</param>
        /// <param name="searchResultType">The type of the item.</param>
        /// <param name="canDelete">CanDelete.</param>
        private SearchResultViewModel(ILevel searchResult, string searchResultName, string location, string searchResultType, bool canDelete)
        {
            this.Item = searchResultName;
            this.Level = searchResult;
            this.Location = location;
            this.Type = searchResultType;
            // Rows start unselected, and Selected is the only property that can change after
            // creation.
            this.Selected = false;
            this.CanDelete = canDelete;
        }

        /// <summary>
        /// Creates a new SearchResultViewModel instance.
        /// </summary>
        /// <param name="level">The found level.</param>
        /// <param name="dataHelper">The data lookup helper.</param>
        /// <returns>A new SearchResultViewModel instance.</returns>
        public static SearchResultViewModel CreateInstance(ILevel level, IDataLookupHelper dataHelper)
        {
            string searchResultName = string.Empty;
            string searchResultType = string.Empty;
            // Deletion is allowed by default. Only plain scheduled content and company items ask
            // LevelManager, so every other kind keeps true.
            bool canDelete = true;
            string location;

            ScheduledContent scheduledContent = level as ScheduledContent;
            if (scheduledContent != null)
            {
                // A scheduled item with no content produces no row, so callers must handle a null
                // result.
                if (scheduledContent.Content == null)
                {
                    return null;
                }

                // The type checks run from the most specific scheduled kind down to the general
                // ScheduledContent, and the first one that succeeds sets the label.
                ScheduledSignApp scheduledApp = level as ScheduledSignApp;
                if (scheduledApp != null)
                {
                    searchResultType = "Scheduled App";
                    // An app is shown by its configured display name, falling back to the level
                    // name when that is null, empty or whitespace.
                    searchResultName = string.IsNullOrWhiteSpace(scheduledApp.Configuration.DisplayName) ? level.Name : scheduledApp.Configuration.DisplayName;
                }
                else if (level is ScheduledFormatTemplate)
                {
                    searchResultType = "Scheduled Template";
                }
                else if (level is ScheduledCategory)
                {
                    searchResultType = "Scheduled Category";
                }
                else if (level is ScheduledContent)
                {
                    searchResultType = "Scheduled Content";
                    canDelete = LevelManager.CanDeleteTreeItem(level);
                }

                // Every scheduled kind except apps takes its name from the content it schedules.
                if (!(level is ScheduledSignApp))
                {
                    searchResultName = scheduledContent.Content.Name;
                }

                Channel parentChannel = scheduledContent.FindParentChannel();
                if (parentChannel != null)
                {
                    // The location joins the channel name and deployment id with a space, so
                    // channel "Main" with id 7 gives "Main 7".
                    location = parentChannel.Name + " " + parentChannel.DeploymentId;
                }
                else
                {
                    // Without a parent channel, the item is placed by its parent playlist. It is
                    // shown by the playlist's machine name when a machine is set, and by the
                    // playlist's own name otherwise.
                    Playlist playlistItem = scheduledContent.FindParentPlaylist();

                    location = playlistItem.Machine != null ? playlistItem.Machine.Name : playlistItem.Name;
                }
            }
            else if (level is ICompanyItem)
            {
                // Machines are labelled "Content Player"; other company items show the name of
                // their runtime type.
                searchResultType = level is Machine ? "Content Player" : level.GetType().Name;

                location = level.Parent != null ? level.Parent.Name : string.Empty;
                Subscription subscription = level as Subscription;
                if (subscription != null)
                {
                    Channel channel = dataHelper.FindChannel(subscription.ChannelUniqueId);
                    searchResultName = "Subscription";
                    // A subscription is named by its channel's deployment id, or as pointing to an
                    // unknown channel when FindChannel finds nothing.
                    searchResultName += channel == null ? " to unknown channel" : " to Channel " + channel.DeploymentId;
                }
                else
                {
                    searchResultName = level.Name;
                }

                canDelete = LevelManager.CanDeleteTreeItem(level);
            }
            else if (level is Content)
            {
                // The first matching type check sets the label, so the order of these checks
                // decides the label for a level that fits more than one.
                if (level is SignApp)
                {
                    searchResultType = "App";
                }
                else if (level is FormatTemplateRegion)
                {
                    searchResultType = "Region";
                }
                else if (level is FormatTemplate)
                {
                    searchResultType = "Template";
                }
                else if (level is ContentCategory)
                {
                    searchResultType = "Content Category";
                }
                else
                {
                    searchResultType = "Content";
                }

                location = "Repository";
                searchResultName = level.Name;
            }
            else if (level is FormatTemplateCategory)
            {
                searchResultType = "Template Category";
                location = "Repository";
                searchResultName = level.Name;
            }
            else
            {
                // Any level not covered above is treated as an error rather than given a generic
                // row.
                throw new InvalidOperationException("Unexpected result type: " + level.GetType()?.ToString());
            }

            SearchResultViewModel searchResult = null;
            if (!string.IsNullOrEmpty(searchResultType))
            {
                searchResult = new SearchResultViewModel(level, searchResultName, location, searchResultType, canDelete);
            }

            return searchResult;
        }

        /// <summary>
        /// Gets the item text.
        /// </summary>
        public string Item { get; private set; }

        /// <summary>
        /// Gets the Type.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Gets the Location.
        /// </summary>
        public string Location { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this item is selected.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets the level.
        /// </summary>
        public ILevel Level { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this item is allowed to be deleted.
        /// </summary>
        public bool CanDelete { get; private set; }
    }
}
