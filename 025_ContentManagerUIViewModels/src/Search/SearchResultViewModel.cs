/*
 * Turns a found tree level into a display row with a name, a type label, a location and a delete
 * flag. CreateInstance chooses these by the level's runtime type: it checks scheduled content
 * first, then company items, then repository content, then template categories, and throws for any
 * other type. It returns null for scheduled content whose content is missing, and whenever no type
 * label was set, so callers must check for null.
 */
using System;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.Shared;

namespace ContentManager.UI.ViewModels.Search
{
    public class SearchResultViewModel : ZalvaTro.UtilWpf.ViewModels.MvvmViewModelBase
    {
        /// <summary>
        /// Private, so rows are made only through CreateInstance; Selected always starts false.
        /// </summary>
        private SearchResultViewModel(ILevel searchResult, string searchResultName, string location, string searchResultType, bool canDelete)
        {
            Item = searchResultName;
            Level = searchResult;
            Location = location;
            Type = searchResultType;
            Selected = false;
            this.CanDelete = canDelete;
        }

        public static SearchResultViewModel CreateInstance(ILevel level, IDataLookupHelper dataHelper)
        {
            string searchResultName = string.Empty;
            string searchResultType = string.Empty;
            // Stays true unless a branch asks LevelManager. In the scheduled branch, only plain
            // scheduled content does.
            bool canDelete = true;

            string location;
            if (level is ScheduledContent sc) 
            {
                if (sc.Content == null)
                    return null;

                // Subtype tests run in order and the first match wins; the final ScheduledContent
                // test catches whatever scheduled kind is left.
                if (level is ScheduledSignApp scsa) 
                {
                    searchResultType = "Scheduled App";
                    searchResultName = string.IsNullOrWhiteSpace(scsa.Configuration.DisplayName) ? level.Name : scsa.Configuration.DisplayName; // For app, it should use DisplayName, not reference Content name.
                }    
                else if (level is ScheduledFormatTemplate)
                    searchResultType = "Scheduled Template";
                else if (level is ScheduledCategory)
                    searchResultType = "Scheduled Category";
                else if (level is ScheduledContent)
                {
                    searchResultType = "Scheduled Content";
                    canDelete = LevelManager.CanDeleteTreeItem(level);
                }

                // Apps keep the name chosen above; every other scheduled kind shows its content's
                // name.
                if(level is not ScheduledSignApp)
                    searchResultName = sc.Content.Name;
                
                // The location is the parent channel's name and deployment id joined by a space.
                // Without a channel, it is the parent playlist's machine name, or the playlist's
                // own name when the playlist has no machine.
                Channel ch = sc.FindParentChannel();
                if (ch != null)
                    location = ch.Name + " " + ch.DeploymentId;
                else
                {
                    Playlist pl = sc.FindParentPlaylist();
                    location = (pl.Machine != null ? pl.Machine.Name : pl.Name);
                }
            }
            else if (level is ICompanyItem ci)
            {
                // Machines are labelled "Channel"; other company items use their runtime class
                // name.
                searchResultType = level is Machine ? "Channel" : level.GetType().Name;
                location = level.Parent != null ? level.Parent.Name : string.Empty;
                
                if (level is Subscription sub)
                {
                    var channel = dataHelper.FindChannel(sub.ChannelUniqueId);
                    searchResultName = "Subscription";
                    // For example, a found channel gives "Subscription to Takeover " followed by
                    // its deployment id, and an unknown channel id gives "Subscription to unknown
                    // takeover".
                    searchResultName += channel == null ? " to unknown takeover" : " to Takeover " + channel.DeploymentId;
                }
                else
                    searchResultName = level.Name; // the search result's name is not necessarily the variant of the level (Machine=>Channel)
                
                canDelete = LevelManager.CanDeleteTreeItem(level);
            }
            else if (level is Content)
            {
                // Checked in this order with the first match winning, so a type that passes two
                // tests gets the earlier label; anything else is plain "Content".
                if (level is SignApp)
                    searchResultType = "App";
                else if (level is FormatTemplateRegion)
                    searchResultType = "Region";
                else if (level is FormatTemplate)
                    searchResultType = "Template";
                else if (level is ContentCategory)
                    searchResultType = "Content Category";
                else
                    searchResultType = "Content";
                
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
                // Any level outside these four groups is rejected here rather than shown with a
                // blank type.
                throw new InvalidOperationException("Unexpected result type: " + level.GetType()?.ToString());
            }

            SearchResultViewModel result = null;
            if (!string.IsNullOrEmpty(searchResultType))
                result = new SearchResultViewModel(level, searchResultName, location, searchResultType, canDelete);

            return result;
        }

        public string Item { get; private set; }
        public string Type { get; private set; }
        public string Location { get; private set; }
        public bool Selected { get; set; }
        public ILevel Level { get; private set; }
        public bool CanDelete { get; private set; }
    }
}
