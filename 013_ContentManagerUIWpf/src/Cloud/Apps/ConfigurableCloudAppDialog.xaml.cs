/*
 * Hosts the editor window for a configurable cloud app and turns its view model's requests into
 * WPF dialogs and message boxes: errors, version history, the breaking-change warning, publishing
 * and closing. Saved user settings are found by the original app's UniqueId. On load they restore
 * the window bounds and expander states; without them, default bounds relative to the sizing
 * parent apply. Closing with unsaved edits asks whether to save. Only a true DialogResult writes
 * fresh settings back into the shared user settings, and Closed then detaches all handlers and
 * cleans up the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.Util;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
/// Interaction logic for ConfigurableCloudAppDialog.xaml
/// </summary>
public partial class ConfigurableCloudAppDialog : System.Windows.Window
{
  /// <summary>
  /// Window used to size and place the dialog, both for default bounds and when saved bounds are
  /// applied.
  /// </summary>
  private readonly IDialogParent _sizingParent;
  /// <summary>
  /// Stays null when no settings were saved for this app; Loaded then falls back to default bounds.
  /// </summary>
  private readonly CloudAppUserSettings? _userSettings;

  /// <summary>
  /// Only builds the XAML; no view model, settings or event handlers are attached.
  /// </summary>
  public ConfigurableCloudAppDialog()
  {
    InitializeComponent();
  }

  public ConfigurableCloudAppDialog(ConfigurableCloudAppViewModel viewModel, IDialogParent sizingParent)
    : this()
  {
    ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
    DataContext = viewModel;

    _sizingParent = sizingParent ?? throw new ArgumentNullException(nameof(sizingParent));

    // When CloudAppSettings is null the lookup is skipped and _userSettings stays null; the
    // discard only absorbs the nullable bool result.
    var _ = ViewModel.Settings.UserSettings.CloudAppSettings?.TryGetValue(ViewModel.Settings.OriginalApp.UniqueId, out _userSettings);
    // The same settings object, possibly null, reaches the parameter control before its Init runs
    // in Loaded.
    Parameters.UserSettings = _userSettings;

    viewModel.Error += ViewModel_Error;
    viewModel.ShowVersionHistoryDialogRequested += ViewModel_ShowVersionHistoryDialogRequested;
    viewModel.ShowBreakingChangeDialogRequested += ViewModel_ShowBreakingChangeDialogRequested;
    viewModel.ShowPublishDialogRequested += ViewModel_ShowPublishDialogRequested;
    viewModel.CloseRequested += ViewModel_CloseRequested;
    // Loaded, Closing and Closed are unhooked again in Cleanup.
    Loaded += This_Loaded;
    Closing += This_Closing;
    Closed += This_Closed;
  }

  private ConfigurableCloudAppViewModel ViewModel { get; }

  private void This_Loaded(object sender, RoutedEventArgs e)
  {
    // If there are settings, use them
    if (_userSettings is not null)
    {
      ReadSettings(_userSettings);
    }
    // Else, use the default behavior
    else
    {
      UiUtil.SetDefaultBounds(this, _sizingParent);
    }

    // Init the ParameterControl after settings are loaded, and anything that is bound to it
    Parameters.Init();
    ViewModel.Init();
  }

  private void ReadSettings(CloudAppUserSettings settings)
  {
    UiUtil.SetBounds(this, settings?.DialogBounds, _sizingParent);

    // Set the sections opened
    if (settings?.Expanders?.TryGetValue("Details", out bool value) ?? false)
    {
      Details.IsExpanded = value;
    }
    if (settings?.Expanders?.TryGetValue("Configuration", out value) ?? false)
    {
      Configuration.IsExpanded = value;
    }
  }

  private void WriteSettings(CloudAppUserSettings settings)
  {
    _ = settings ?? throw new ArgumentNullException(nameof(settings));

    settings.DialogBounds = UiUtil.GetBounds(this);
    // Replaces the whole expander map rather than merging, so keys other than these two are
    // dropped.
    settings.Expanders = new SwitchSettings
    {
      [nameof(Details)] = Details.IsExpanded,
      [nameof(Configuration)] = Configuration.IsExpanded
    };

    // The parameter control adds its own state to the same settings object.
    Parameters.WriteSettings(settings);
  }

  private void This_Closing(object sender, CancelEventArgs e)
  {
    // Ask whether or not to save changes
    if (DialogResult != true && ViewModel.IsDirty)
    {
      // Asked only when the dialog was not already accepted and the view model reports edits. Yes
      // sets DialogResult true so Closed stores settings, No closes without storing, and Cancel
      // keeps the window open.
      var saveResult = MessageBox.Show("This Cloud Appmaker has been edited. Save changes?", "Cloud Appmaker", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
      switch (saveResult)
      {
        case MessageBoxResult.Yes:
          DialogResult = true;
          e.Cancel = false;
          return;
        case MessageBoxResult.No:
          DialogResult = false;
          e.Cancel = false;
          return;
        case MessageBoxResult.Cancel:
          DialogResult = null;
          e.Cancel = true;
          return;
      }
    }
  }

  private void This_Closed(object sender, EventArgs e)
  {
    // Save dialog size and position for next time it is opened
    if (DialogResult == true)
    {
      // The settings dictionary is created on first save if it does not exist yet.
      var settings = ViewModel.Settings.UserSettings;
      if (settings.CloudAppSettings is null)
      {
        settings.CloudAppSettings = new();
      }

      // A new object replaces any existing entry for this UniqueId instead of updating the one
      // loaded at startup.
      var userSettings = new CloudAppUserSettings();
      WriteSettings(userSettings);
      ViewModel.Settings.UserSettings.CloudAppSettings[ViewModel.Settings.OriginalApp.UniqueId] = userSettings;
    }

    // Runs whether or not settings were saved.
    Cleanup();
  }

  private void Cleanup()
  {
    ViewModel.CloseRequested -= ViewModel_CloseRequested;
    ViewModel.ShowVersionHistoryDialogRequested -= ViewModel_ShowVersionHistoryDialogRequested;
    ViewModel.ShowPublishDialogRequested -= ViewModel_ShowPublishDialogRequested;
    ViewModel.ShowBreakingChangeDialogRequested -= ViewModel_ShowBreakingChangeDialogRequested;
    ViewModel.Error -= ViewModel_Error;
    ViewModel.Cleanup();

    Loaded -= This_Loaded;
    Closing -= This_Closing;
    Closed -= This_Closed;
  }

  private void ViewModel_Error(object sender, FieldEventArgs<string> e)
  {
    // Invoke marshals to the UI thread, so the view model may raise Error from any thread; the
    // raiser blocks until the box is dismissed.
    Dispatcher.Invoke(() => MessageBox.Show(this, e.Value, "Error", MessageBoxButton.OK, MessageBoxImage.Error));
  }

  private void ViewModel_ShowVersionHistoryDialogRequested(object sender, EventArgs e)
  {
    // The history dialog shares this editor's view model as its DataContext and is shown modally.
    var dialog = new PublishHistoryDialog
    {
      DataContext = ViewModel,
      Owner = this,
      WindowStartupLocation = WindowStartupLocation.CenterOwner
    };

    dialog.ShowDialog();
  }

  private void ViewModel_ShowBreakingChangeDialogRequested(object sender, EventArgs e)
  {
    MessageBox.Show(this,
      "This change cannot be published to applet instances in Cloud. " +
      Environment.NewLine +
      Environment.NewLine +
      "To continue with this change, please make a copy of this Cloud Appmaker and its contents, and publish as a new Cloud Appmaker." +
      Environment.NewLine +
      Environment.NewLine +
      "To resume publishing to Cloud, please undo this change.",
      "Breaking Change Warning",
      MessageBoxButton.OK,
      MessageBoxImage.Error);
  }

  private void ViewModel_ShowPublishDialogRequested(object sender, PublishConfigurableCloudAppEventArgs e)
  {
    var dialog = new PublishConfigurableCloudAppDialog(e.ViewModel)
    {
      Owner = this,
      WindowStartupLocation = WindowStartupLocation.CenterOwner
    };
    // The publish dialog's result goes back to the view model through the event args.
    e.DialogResult = dialog.ShowDialog();
  }

  private void ViewModel_CloseRequested(object sender, FieldEventArgs<bool> e)
  {
    // A null value only resets DialogResult and leaves the window open.
    DialogResult = e.Value;

    if (DialogResult.HasValue)
    {
      Close();
    }
  }
}
