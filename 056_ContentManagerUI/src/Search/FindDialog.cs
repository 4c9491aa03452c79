/*
 * Runs a case-insensitive literal-substring search over content, templates, apps, their scheduled
 * occurrences and the network tree, and shows the combined hits in the results control. The Find
 * button moves the text to the top of the recent-search history and then queries. Hits are
 * concatenated in a fixed order: content-related, template-related, app-related, then network
 * items. The last query text is kept so that a deletion in the results control reruns the same
 * query. The history is copied from the controller at construction and written back only when the
 * Close button is clicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Services;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels;

namespace ContentManager.UI.Search;

/// <summary>
///     The dialog that searches the company for items containing a text.
/// </summary>
public partial class FindDialog : Form
{
    /// <summary>
    /// Set only by the public constructor and also handed to the results control. It supplies the
    /// data provider, the id lists that are searched, and the recent-search list.
    /// </summary>
    private readonly MainFormController _controller;
    /// <summary>
    /// Working copy of the history, with the most recent search first. The combo box items are
    /// rebuilt from it after each change.
    /// </summary>
    private readonly BindingList<string> _recentSearches = new BindingList<string>();
    /// <summary>
    /// Text of the last query. It is reused when items are deleted, so edits typed into the box
    /// since then do not change the refreshed query.
    /// </summary>
    private string _searchText;

    /// <summary>
    ///     Creates a new FindDialog
    /// </summary>
    public FindDialog(MainFormController controller)
        : this()
    {
        _controller = controller;
        // The designer leaves the results control's controller null, so it is assigned here before
        // any query can run.
        _findResultsControl.Controller = controller;

        foreach (string search in _controller.RecentSearches)
        {
            _recentSearches.Add(search);
        }

        // Fills the drop-down with the history copied in just above.
        UpdateFindTextControls();
        _findResultsControl.NameLinkClicked += FindResultsControl_NameLinkClicked;
        _findResultsControl.ItemsDeleted += FindResultsControl_ItemsDeleted;
    }

    private FindDialog()
    {
        // Builds the controls and wires the Find and Close click handlers. The public constructor
        // chains here first so the controls exist before it uses them.
        InitializeComponent();
    }

    private void FindButton_Click(object sender, EventArgs e)
    {
        _searchText = SearchText;
        //Remove search-string from recent list, so it's never duplicated, then insert it as the first one
        int oldIndex = _recentSearches.IndexOf(SearchText);
        // Example: with history ["x","y","z"], searching "y" finds index 1 and removes it, and the
        // insert at 0 gives ["y","x","z"]. A text not already in the list is only inserted.
        if (oldIndex >= 0)
        {
            _recentSearches.RemoveAt(oldIndex);
        }

        _recentSearches.Insert(0, SearchText);
        PerformQuery(_searchText);
        // Rebuilds the drop-down so it shows the reordered history.
        UpdateFindTextControls();
    }

    /// <summary>
    ///     Performs the query to find the items. If the text box is empty, clears the list.
    /// </summary>
    public void PerformQuery()
    {
        // Unlike FindButton_Click, this path leaves the history unchanged.
        if (!string.IsNullOrEmpty(SearchText))
        {
            _searchText = SearchText;
            PerformQuery(SearchText);
        }
        else
        {
            // An empty box clears the results instead of running a query.
            _findResultsControl.SetResults(new List<ILevel>());
        }
    }

    private void PerformQuery(string searchText)
    {
        // The four result groups are passed to the results control in this order.
        _findResultsControl.SetResults(FindScheduledContentAndContent(searchText).Concat(FindScheduledTemplatesAndTemplates(searchText))
            .Concat(FindScheduledAppsAndApps(searchText)).Concat(
                FindNetworkTreeItems(searchText)));
    }

    /// <summary>
    ///     Gets/sets the text in the text box.
    /// </summary>
    public string SearchText
    {
        get => _findTextComboBox.Text;
        set => _findTextComboBox.Text = value;
    }

    public event EventHandler<LevelEventArgs> NameLinkClicked;

    private void OnNameLinkClicked(ILevel level)
    {
        EventHandler<LevelEventArgs> handler = NameLinkClicked;
        // Copies the delegate to a local first, so a handler removed between the null check and
        // the call cannot cause a null invocation.
        handler?.Invoke(this, new LevelEventArgs(level));
    }

    private IEnumerable<T> ItemsFromSearchParameters<T>(string text, IEnumerable<Guid> keys, Func<Guid, T> findFunction) where T : Content
    {
        // One regex is built per call and reused for every item. Ids whose lookup returns null are
        // dropped. An item matches when its Name, or its Description if that is not null, contains
        // the text.
        Regex containsTextRegex = CreateContainsRegEx(text);
        return keys.Select(itemId => findFunction(itemId)).Where(item => item is not null && ((item.Description is not null && containsTextRegex.IsMatch(item.Description)) || containsTextRegex.IsMatch(item.Name)));
    }

    private List<ILevel> FindScheduledContentAndContent(string searchText)
    {
        IDataProviderService dataHelper = _controller.DataProviderService;
        IEnumerable<Content> foundContent = ItemsFromSearchParameters(searchText,
            _controller.ContentIds,
            dataHelper.FindContent);
        var results = new List<ILevel>();

        //Scheduled Content
        bool workflowEnabled = dataHelper.Settings.WorkflowEnabled;
        // Occurrences are gathered first. The found items themselves are appended after all of
        // them.
        foreach (Content findOriginalContent in foundContent)
        {
            Content originalContent = findOriginalContent;

            //If we find a content item which is not original, and we use workflow 
            //then we need to obtain the original id
            if (workflowEnabled && !findOriginalContent.IsOriginalItem && findOriginalContent.RelatedItemId != Guid.Empty)
            {
                originalContent = dataHelper.FindContent(findOriginalContent.RelatedItemId);
            }
            //We want to find the schedule occurences of the content, not those related to the scheduled
            //copies of the content generated by workflow
            if (originalContent is not null)
            {
                // If the related-item lookup returns null, no occurrences are added for that hit,
                // but the hit itself is still appended below.
                results.AddRange(_controller.DataProviderService.FindScheduledOccurrences(originalContent));
            }
        }

        results.AddRange(foundContent);
        return results;
    }

    private List<ILevel> FindScheduledTemplatesAndTemplates(string searchText)
    {
        List<FormatTemplate> foundTemplates = ItemsFromSearchParameters(searchText,
            _controller.VisibleTemplateIds,
            _controller.DataProviderService.FindTemplate).ToList();
        // The ids go into a HashSet so that each scheduled entry is checked with a set lookup.
        // Occurrences come before the templates in the list.
        var results = new List<ILevel>(FindAllScheduledTemplates(new HashSet<Guid>(foundTemplates.Select(t => t.UniqueId))));
        results.AddRange(foundTemplates);
        return results;
    }

    private List<ILevel> FindScheduledAppsAndApps(string searchText)
    {
        List<SignApp> foundApps = ItemsFromSearchParameters(searchText,
            _controller.VisibleAppIds,
            _controller.DataProviderService.FindApp).ToList();
        // The text is passed on as well, so a scheduled app can match by its configured display
        // name even when its app did not match.
        var results = new List<ILevel>(FindAllScheduledApps(new HashSet<Guid>(foundApps.Select(a => a.UniqueId)), searchText));
        results.AddRange(foundApps);
        return results;
    }

    private List<ScheduledFormatTemplate> FindAllScheduledTemplates(ISet<Guid> templateIds)
    {
        List<ScheduledFormatTemplate> result = new();
        // Both the location's own playlists and each channel's playlist are scanned. keepGoing is
        // set true in every callback, so the iteration visits every location.
        _controller.DataProviderService.Company.IterateLocations((Location location, out bool keepGoing) =>
        {
            if (location.Playlists is not null)
            {
                foreach (Playlist playlist in location.Playlists)
                {
                    FindAllScheduledTemplates(playlist, templateIds, result);
                }
            }

            foreach (Channel channel in location.MachinesAndChannels())
            {
                if (channel.Playlist is not null)
                {
                    FindAllScheduledTemplates(channel.Playlist, templateIds, result);
                }
            }

            keepGoing = true;
        });
        return result;
    }

    private void FindAllScheduledTemplates(Playlist playlist, ISet<Guid> templateIds, List<ScheduledFormatTemplate> results)
    {
        // A scheduled entry is kept when its ContentUniqueId is one of the matched template ids.
        results.AddRange(playlist.ScheduledFormatTemplates.Where(sft => templateIds.Contains(sft.ContentUniqueId)));
    }


    private List<ScheduledSignApp> FindAllScheduledApps(ISet<Guid> appIds, string searchText)
    {
        List<ScheduledSignApp> result = new();
        _controller.DataProviderService.Company.IterateLocations((Location location, out bool keepGoing) =>
        {
            if (location.Playlists is not null)
            {
                foreach (Playlist playlist in location.Playlists)
                {
                    FindAllScheduledApps(playlist, appIds, searchText, result);
                }
            }

            foreach (Channel channel in location.MachinesAndChannels())
            {
                if (channel.Playlist is not null)
                {
                    FindAllScheduledApps(channel.Playlist, appIds, searchText, result);
                }
            }

            keepGoing = true;
        });
        return result;
    }

    private void FindAllScheduledApps(Playlist playlist, ISet<Guid> appIds, string searchText, List<ScheduledSignApp> results)
    {
        // A new regex is built for each playlist scanned.
        Regex containsTextRegex = CreateContainsRegEx(searchText);
        playlist.IterateScheduledContent((ScheduledContent scheduledContent, out bool keepGoing) =>
        {
            if (scheduledContent is ScheduledSignApp scheduledSignApp)
            {
                // A null DisplayName is replaced by an empty string before matching.
                if (appIds.Contains(scheduledSignApp.ContentUniqueId) || containsTextRegex.IsMatch(scheduledSignApp.Configuration.DisplayName ?? string.Empty))
                {
                    results.Add(scheduledSignApp);
                }
            }

            keepGoing = true;
        });
    }

    private IEnumerable<ILevel> FindNetworkTreeItems(string searchText)
    {
        var results = Enumerable.Empty<ILevel>();

        // If the provider or its company is null, an empty sequence is returned. The Concat chain
        // is lazy, so the filters run only when the results are enumerated.
        if (_controller.DataProviderService is not null && _controller.DataProviderService.Company is not null)
        {
            Regex containsTextRegex = CreateContainsRegEx(searchText);

            Company company = _controller.DataProviderService.Company;

            // Locations match by Name only. Channels and machines match by Description, Name or
            // DeploymentId. Subscriptions match by their channel's DeploymentId, and playlists by
            // Name.
            results = results.Concat(company.DescendantLocations.Where(loc => containsTextRegex.IsMatch(loc.Name)));

            results = results.Concat(company.DescendantChannels.Where(c =>
                containsTextRegex.IsMatch(c.Description)
                || containsTextRegex.IsMatch(c.Name)
                || containsTextRegex.IsMatch(c.DeploymentId)));

            results = results.Concat(company.DescendantMachines.Where(m =>
                containsTextRegex.IsMatch(m.Description)
                || containsTextRegex.IsMatch(m.Name)
                || containsTextRegex.IsMatch(m.DeploymentId)));

            results = results.Concat(company.DescendantSubscriptions.Where(m =>
                ChannelNameMatchesSubscription(m, _controller.DataProviderService, containsTextRegex)));

            results = results.Concat(company.DescendantPlaylists.Where(p => containsTextRegex.IsMatch(p.Name)));
        }

        return results;
    }

    /// <summary>
    /// Checks if the deployment id of the contained Channel matches the specified regex
    /// </summary>
    /// <param name="sub">The subscription with the channel</param>
    /// <param name="dataHelper">Data helper of the company</param>
    /// <param name="regex">Regex to search with</param>
    /// <returns>True if the channel exists and its deployment id matches the regex</returns>
    private bool ChannelNameMatchesSubscription(Subscription sub, IDataLookupHelper dataHelper, Regex regex)
    {
        bool matched = false;

        Channel subscriptionChannel = dataHelper.FindChannel(sub.ChannelUniqueId);

        if (subscriptionChannel is not null)
        {
            matched = regex.IsMatch(subscriptionChannel.DeploymentId);
        }

        return matched;
    }

    private void UpdateFindTextControls()
    {
        // BeginUpdate and EndUpdate hold off repainting while the items are cleared and refilled
        // in history order.
        _findTextComboBox.BeginUpdate();
        _findTextComboBox.Items.Clear();
        foreach (string pastSearch in _recentSearches)
        {
            _findTextComboBox.Items.Add(pastSearch);
        }

        _findTextComboBox.EndUpdate();
    }

    private void FindResultsControl_ItemsDeleted(object sender, EventArgs e) => PerformQuery(_searchText);

    /// <summary>
    /// Re-raises the click with the dialog as sender.
    /// </summary>
    private void FindResultsControl_NameLinkClicked(object sender, LevelEventArgs e) => OnNameLinkClicked(e.Level);

    private void CloseButton_Click(object sender, EventArgs e)
    {
        // The controller's list is cleared and refilled in place, so anything holding that same
        // list sees the new order. Escape also triggers this handler, because _closeButton is the
        // form's CancelButton.
        IList<string> localRecentSearches = _controller.RecentSearches;

        localRecentSearches.Clear();
        foreach (string search in _recentSearches)
        {
            localRecentSearches.Add(search);
        }

        Close();
    }

    /// <summary>
    /// Escapes the search text and create a Regex that satisfies a search On content meta-data
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    private Regex CreateContainsRegEx(string text)
    {
        // Regex.Escape makes characters such as '.' and '*' literal, so "a.b" matches "xA.By" but
        // not "axb".
        return new Regex(Regex.Escape(text), RegexOptions.IgnoreCase);
    }
}
