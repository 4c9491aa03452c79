/*
 * Collects an application ID and a version for publishing. PublishOptionsEventArgs hands this view
 * model to whatever shows the dialog. Save is allowed only while validation passes, and each
 * validation run also refreshes Message. Save and Cancel end the dialog through CloseRequested
 * with true or false.
 */
using ZalvaTro.Base;
using System;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.Util;
using ZalvaTro.UtilWpf.ViewModels;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.Cloud.Apps;

public class PublishOptionsEventArgs : DialogEventArgs
{
    public PublishOptionsEventArgs( PublishOptionsViewModel viewModel )
    {
        ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
    }

    public PublishOptionsViewModel ViewModel { get; }
}

public class PublishOptionsViewModel : MvvmViewModelBase
{
    private string _appId;
    private string _version;
    private string _message;
    private bool _canSave = true;

    public PublishOptionsViewModel()
    {
        SaveCommand = new RelayCommand(Save, CanSave);
        CancelCommand = new RelayCommand(Cancel);
    }

    /// <summary>
    /// A change to this value re-queries the Save command, which runs Validate and updates Message.
    /// </summary>
    public string AppId {
        get => _appId;
        set
        {
            if (SetProperty(ref _appId, value.AsNullIfWhiteSpace(), nameof(AppId)))
            {
                SaveCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public string Version
    {
        get => _version;
        set
        {
            if (SetProperty(ref _version, value.AsNullIfWhiteSpace(), nameof(Version)))
            {
                SaveCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public string Message {
        get => _message;
        private set => SetProperty(ref _message, value.AsNullIfWhiteSpace(), nameof(Message));
    }

    public IRelayCommand SaveCommand { get; }
    public IRelayCommand CancelCommand { get; }

    /// <summary>
    /// Called by the command whenever it checks if it can execute, so validation and its message
    /// stay current as a side effect.
    /// </summary>
    private bool CanSave()
    {
        Validate();
        return _canSave;
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: the ID is present, the ID parses as a
    /// GUID, the version is present, and the version is well formed. That failure's text is left in
    /// Message.
    /// </summary>
    private void Validate()
    {
        Message = null;
        _canSave = true;

        if ( string.IsNullOrWhiteSpace( AppId ) )
        {
            Message = "Application ID is required.";
            _canSave = false;
            return;
        }

        if (!Guid.TryParse(AppId, out _))
        {
            Message = "Application ID is invalid.";
            _canSave = false;
            return;
        }

        if ( string.IsNullOrWhiteSpace( Version ) )
        {
            Message = "Version is required.";
            _canSave = false;
            return;
        }

        // Only major.minor is accepted: "2.1" passes; "2" fails because Version.TryParse needs at
        // least two parts; "2.1.0" fails because Build is then 0 rather than -1.
        if ( !System.Version.TryParse( Version, out System.Version version ) || version.Major < 0 || version.Minor < 0 ||
             version.Build != -1 || version.Revision != -1 )
        {
            Message = "Version is invalid.";
            _canSave = false;
        }
    }

    /// <summary>
    /// Validation runs again here because Save can be invoked without the can-execute check having
    /// just run.
    /// </summary>
    private void Save()
    {
        if (!CanSave())
            return;

        OnCloseRequested(FieldEventArgs.Create(true));
    }

    private void Cancel()
    {
        OnCloseRequested( FieldEventArgs.Create( false ) );
    }

    public event EventHandler<FieldEventArgs<bool>> CloseRequested;

    protected virtual void OnCloseRequested( FieldEventArgs<bool> e )
    {
        CloseRequested?.Invoke( this, e );
    }
}
