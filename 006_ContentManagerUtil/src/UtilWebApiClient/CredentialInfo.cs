using System.Net;

namespace ZALVATRO.UtilWebApiClient;

/// <summary>
/// User name, password and optional domain for servers that ask for Windows or Basic sign-in.
/// </summary>
public class CredentialInfo
{
    public CredentialInfo(string userName, string password, string domain)
    {
        UserName = userName;
        Password = password;
        Domain = domain;
    }

    public string UserName { get; }

    public string Password { get; }

    public string Domain { get; }

    internal NetworkCredential ToNetworkCredential() => new NetworkCredential(UserName, Password, Domain ?? string.Empty);

    /// <summary>
    /// Identifies the credentials without holding the password in clear text.
    /// </summary>
    internal string Key => Domain + "\\" + UserName + ":" + (Password ?? string.Empty).GetHashCode();
}
