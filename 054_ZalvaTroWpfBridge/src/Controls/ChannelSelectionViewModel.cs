/*
 * Holds an id-sorted list of channel view models and the user's selection, and exports the
 * selected channel by sending an ExportChannelMessage on the MVVM Light default messenger.
 * Collection change events hook or unhook each channel's PropertyChanged, so validity and
 * related-profile changes refresh the error message and the command state. The export command
 * stays disabled from the send until a recipient calls Complete on the message.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
// using ContentManager.Model; (names no namespace in the tree; nothing from it is used)
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.PlayerManagerLink;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

namespace ZalvaTro.WpfBridge.Controls;

public class ChannelSelectionViewModel : ConfigurationViewModel
{
    public const string SelectedChannelPropertyName = nameof(SelectedChannel);

    #region Properties / Commands

    private ChannelConfigurationViewModel? _selectedChannel;

    /// <summary>
    /// Gets/sets the <see cref="ChannelConfigurationViewModel"/> selected by the user.
    /// </summary>
    /// <remarks>
    /// Raises <see cref="GalaSoft.MvvmLight.ObservableObject.PropertyChanged"/> event.
    /// 
    /// </remarks>
    public ChannelConfigurationViewModel? SelectedChannel
    {
        get => _selectedChannel;
        set
        {
            // Compares by reference, so assigning an equal but different view model still counts
            // as a change.
            if (ReferenceEquals(_selectedChannel, value))
                return;

            _selectedChannel = value;
            RaisePropertyChanged(SelectedChannelPropertyName);
            // CanExportChannel depends on the selection, so WPF is told to re-query command
            // states.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    private readonly ObservableCollection<ChannelConfigurationViewModel> _channels = new();

    /// <summary>
    /// Gets the <see cref="ChannelConfigurationViewModel"/>s.
    /// </summary>
    public ObservableCollection<ChannelConfigurationViewModel> Channels => _channels;

    private readonly ICommand _exportChannelCommand;

    /// <summary>
    /// Gets the command used to export the <see cref="SelectedChannel"/>.
    /// </summary>
    public ICommand ExportChannelCommand => _exportChannelCommand;

    #endregion
    #region Fields

    /// <summary>
    /// Cleared while an export is in flight so the command cannot start a second one, and set back
    /// when the callback runs.
    /// </summary>
    private bool _canExportChannel = true;

    #endregion
    #region Constructors

    public ChannelSelectionViewModel()
    {
        _exportChannelCommand = new RelayCommand(
            ExportChannel,
            CanExportChannel);

        _channels.CollectionChanged += Channels_CollectionChanged;

        UpdateErrorMessage();
    }

    #endregion
    #region Methods

    public ChannelConfigurationViewModel? FindChannel(string id)
    {
        return _channels.FirstOrDefault(c => Paths.AreChannelIdsEqual(c.Id, id));
    }

    /// <summary>
    /// Export is allowed only when no export is pending, a channel is selected, and that channel
    /// has no related profile or one that is not running.
    /// </summary>
    private bool CanExportChannel()
    {
        var channel = SelectedChannel;

        return _canExportChannel
               && channel is not null
               && (channel.RelatedProfile is null || !channel.RelatedProfile.IsRunning);
    }

    private void ExportChannel()
    {
        SetCanExportChannel(false);

        // The null-forgiving operator relies on CanExportChannel having required a selection. The
        // callback shows any non-null error and re-enables the command, and it runs only when a
        // recipient calls Complete.
        Messenger.Default.Send(new ExportChannelMessage(SelectedChannel!.Id, error =>
        {
            if (error is not null)
                SendErrorMessage($"Error saving sign:\n\n{error}", "Error");

            SetCanExportChannel(true);
        }));
    }

    public override void Cleanup()
    {
        _channels.CollectionChanged -= Channels_CollectionChanged;
        // Unhooks every channel still in the list, because the collection handler is already
        // detached and would not do it.
        foreach (var channel in _channels)
            channel.PropertyChanged -= Channel_PropertyChanged;
        base.Cleanup();
    }

    private void Channel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(ChannelConfigurationViewModel.RelatedProfile):
                // RelatedProfile feeds CanExportChannel, so command states are re-queried.
                // Validity is not affected, hence the early return.
                CommandManager.InvalidateRequerySuggested();
                return;
            case nameof(ChannelConfigurationViewModel.IsValid):
                UpdateErrorMessage();
                break;
        }
    }

    private void Channels_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (var item in e.NewItems!)
                {
                    ((ChannelConfigurationViewModel)item).PropertyChanged += Channel_PropertyChanged;
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (var item in e.OldItems!)
                {
                    ((ChannelConfigurationViewModel)item).PropertyChanged -= Channel_PropertyChanged;
                }
                break;
        }

        // Runs for every action, including the Reset from Clear that the switch ignores, so
        // loading three channels through SetChannels updates the error message and marks dirty
        // four times.
        UpdateErrorMessage();

        MarkDirty();
    }

    public void SetChannels(IEnumerable<ChannelConfigurationViewModel> value)
    {
        if (value is null)
            throw new ArgumentNullException(nameof(value));

        if (!value.Any())
            throw new ArgumentException($"{nameof(value)} must have at least one item");

        // With no selection, the lookup below uses the literal id "(default)", so a channel
        // matching it becomes selected and otherwise none is.
        var selectedChannelId = SelectedChannel is null ? "(default)" : SelectedChannel.Id;

        // Clearing raises a Reset, not Remove, so handlers on the old channels are detached here
        // first; only the Add events below hook the new ones.
        foreach (var channel in _channels)
            channel.PropertyChanged -= Channel_PropertyChanged;
        _channels.Clear();

        // Sorted case-insensitively by id, so b, A, c becomes A, b, c. Each Add raises an event
        // that hooks the channel's handler.
        foreach (var channel in value.OrderBy(c => c.Id, StringComparer.OrdinalIgnoreCase))
            _channels.Add(channel);

        // If the previously selected id is gone, FindChannel yields null and the selection is
        // cleared.
        SelectedChannel = FindChannel(selectedChannelId);
    }

    private void SetCanExportChannel(bool value)
    {
        _canExportChannel = value;
        CommandManager.InvalidateRequerySuggested();
    }

    private void UpdateErrorMessage()
    {
        var invalidChannelIds = _channels.Where(c => !c.IsValid)
            .Select(c => c.Id);

        // One invalid channel x gives "The channel x is invalid.", several are joined by
        // Text.PrettyJoinItems with "and", and none sets the message to null.
        ErrorMessage = invalidChannelIds.Any()
            ? invalidChannelIds.Count() == 1
                ? $@"The channel {invalidChannelIds.First()} is invalid."
                : $@"The channels {Text.PrettyJoinItems(",", "and", true, invalidChannelIds)} are invalid."
            : null;
    }

    #endregion

    public class ExportChannelMessage
    {
        public readonly string ChannelId;
        private readonly Action<string?>? _callback;

        public ExportChannelMessage(string channelId, Action<string?>? callback)
        {
            // The id is stored as Paths.MassageChannelId returns it, not as passed.
            ChannelId = Paths.MassageChannelId(channelId);
            _callback = callback;
        }

        public void Complete(string? error)
        {
            _callback?.Invoke(error);
        }
    }
}
