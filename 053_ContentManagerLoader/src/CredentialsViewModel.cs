/*
 * Holds a username and a password as bindable properties. Each setter stores its value through the
 * base class's SetProperty.
 */
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.Loader;

public class CredentialsViewModel : MvvmViewModelBase
{
    private string _password;
    private string _username;

    public string Password
    {
        get { return _password; }
        set { SetProperty(ref _password, value); }
    }

    public string Username
    {
        get { return _username; }
        set { SetProperty(ref _username, value); }
    }
}
