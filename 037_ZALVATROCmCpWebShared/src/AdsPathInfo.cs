/*
 * Parses a WinNT directory path in the constructor into prefix, domain, optional server, object
 * name and optional object class, and rebuilds a login-style identity and a parent path from those
 * parts. Any other scheme, or a wrong count of slash or comma segments, throws
 * InvalidOperationException. A constructed instance therefore always holds a parsed WinNT path.
 */
using System;

namespace ZALVATRO.CmCpWebShared;

public class AdsPathInfo
{
    private static readonly string WinNtPrefix = "WinNT://";

    private string _prefix;
    private readonly string _path;
    private string _domainName;
    private string _serverName;
    private string _objectName;
    private string _objectClass;

    #region Public properties

    public string Prefix { get => _prefix; }

    public string Path { get => _path; }

    public string DomainName { get => _domainName; }

    public string ServerName { get => _serverName; }

    public string ObjectName { get => _objectName; }

    public string ObjectClass { get => _objectClass; }

    /// <summary>
    /// Server wins over domain, so a three-segment path names its identity after the server.
    /// </summary>
    public string ServerOrDomainName => string.IsNullOrEmpty(ServerName)
        ? DomainName
        : ServerName;

    public string WindowsIdentityName =>
        $"{ServerOrDomainName}\\{ObjectName}";

    #endregion

    #region Constructors and methods

    public AdsPathInfo(string path)
    {
        _path = path;

        Parse();
    }

    private void Parse()
    {
        if (_path.StartsWith(WinNtPrefix, StringComparison.OrdinalIgnoreCase))
            ParseWinNtPath();
        else
            throw new InvalidOperationException("Unsupported path type");
    }

    private void ThrowInvalidFormatException()
    {
        throw new InvalidOperationException("Invalid format");
    }

    private void ParseObject(string text)
    {
        // Example: "obj,user" sets name obj and class user, while "obj" leaves the class null. Two
        // or more commas throw.
        var items = text.Split(',');

        switch (items.Length)
        {
            case 1:
                _objectName = items[0];
                break;
            case 2:
                _objectName = items[0];
                _objectClass = items[1];
                break;
            default:
                ThrowInvalidFormatException();
                break;
        }
    }

    private void ParseWinNtPath()
    {
        _prefix = WinNtPrefix;

        var text = _path.Substring(WinNtPrefix.Length);
        var items = text.Split('/');
        switch (items.Length)
        {
            case 2:
                _domainName = items[0];
                ParseObject(items[1]);
                break;
            case 3:
                _domainName = items[0];
                _serverName = items[1];
                ParseObject(items[2]);
                break;
            default:
                ThrowInvalidFormatException();
                break;
        }
    }
    #endregion

    public string ParentPath
    {
        get
        {
            var path = Prefix;
            if (!String.IsNullOrEmpty(DomainName))
                path += DomainName + "/";

            if (!String.IsNullOrEmpty(ServerName))
                path += ServerName + "/";

            return path;
        }
    }
}
