using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ContentManager.Util;

/// <summary>
/// Folder and file locations shared by the Content Manager, the Content Player and its service.
/// Every path is built from <see cref="ZalvatroCommonDataPath"/> at the time it is read, so a call
/// to <see cref="SetZalvatroCommonDataPath"/> moves all of them at once.
/// </summary>
/// <remarks>
/// Layout under the common data folder (R) and the player root (S = R\Signage, shared as "Signage"):
/// S\Channels\{channel}\{Content,Cache,Deployment.xml,...}, S\DeploymentManager\Channels\{channel},
/// S\NewDeployment, S\Profiles\{profile}\Logs, S\Logs and S\Backup.
/// </remarks>
public static class Paths
{
    private const string CompanyFolderName = "ZALVATRO";
    private const string ContentManagerFolderName = "Content Manager";
    private const string DefaultProductName = "Content Manager";

    /// <summary>
    /// Both the default channel id and the default profile name; also the folder name of each.
    /// </summary>
    private const string DefaultName = "(default)";

    private const string SignageFolderName = "Signage";
    private const string ChannelsFolderName = "Channels";
    private const string ContentFolderName = "Content";
    private const string CacheFolderName = "Cache";
    private const string LogsFolderName = "Logs";
    private const string UploadFolderName = "Upload";
    private const string ProfilesFolderName = "Profiles";
    private const string NewDeploymentFolderName = "NewDeployment";

    private static readonly string[] AuxiliaryLogNames = { "InteractionLog", "ReportDataLog" };

    private static volatile string _zalvatroCommonDataPath;

    #region Common data

    /// <summary>
    /// The machine-wide data folder; CommonApplicationData\ZALVATRO unless another folder was set.
    /// </summary>
    public static string ZalvatroCommonDataPath => _zalvatroCommonDataPath ?? DefaultZalvatroCommonDataPath;

    /// <summary>
    /// A null or blank path restores the default folder, so the registry value can be passed as read.
    /// </summary>
    public static void SetZalvatroCommonDataPath(string path)
    {
        _zalvatroCommonDataPath = string.IsNullOrWhiteSpace(path) ? null : path.Trim();
    }

    private static string DefaultZalvatroCommonDataPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyFolderName);

    public static string LocalSettingsPath => Path.Combine(ZalvatroCommonDataPath, "Settings");

    public static string LocalCloudPath => Path.Combine(ZalvatroCommonDataPath, "Cloud");

    public static string LocalLicensesPath => Path.Combine(ZalvatroCommonDataPath, "Licenses");

    public static string LocalPluginsPath => Path.Combine(ZalvatroCommonDataPath, "Plugins");

    public static string LocalAppsPath => Path.Combine(ZalvatroCommonDataPath, "Apps");

    public static string LocalDownloadDir => Path.Combine(ZalvatroCommonDataPath, "Downloads");

    public static string InstallerDataPath => Path.Combine(ZalvatroCommonDataPath, "Installer");

    public static string InstallerCommandLinePath => Path.Combine(InstallerDataPath, "CommandLine.txt");

    #endregion

    #region Content Manager

    public static string ContentManagerLogPath => Path.Combine(ZalvatroCommonDataPath, ContentManagerFolderName, LogsFolderName);

    public static string ContentManagerPluginsPath => Path.Combine(ZalvatroCommonDataPath, ContentManagerFolderName, "Plugins");

    /// <summary>
    /// The current user's Content Manager folder; also the location of the local (app data) storage.
    /// </summary>
    public static string UserAppDataPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyFolderName, ContentManagerFolderName);

    public static string ContentManagerSettingsPath => Path.Combine(UserAppDataPath, "ContentManagerSettings.xml");

    public static string ContentManagerLegacySettingsPath => Path.Combine(UserAppDataPath, "Settings.xml");

    public static string ContentManagerPreviewPath => Path.Combine(UserAppDataPath, "Preview");

    public static string PlayLogDirectory => Path.Combine(UserAppDataPath, "PlayLogs");

    public static string CefSharpRootDataPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyFolderName, "CefSharp");

    /// <summary>
    /// The product of the entry assembly, or "Content Manager" when it names none.
    /// </summary>
    public static string ProductName
    {
        get
        {
            var product = Assembly.GetEntryAssembly()?.GetCustomAttributes(typeof(AssemblyProductAttribute), false)
                .OfType<AssemblyProductAttribute>().FirstOrDefault()?.Product;
            return string.IsNullOrWhiteSpace(product) ? DefaultProductName : product;
        }
    }

    /// <summary>
    /// For example "ContentManager/6.5.0.15584".
    /// </summary>
    public static string WebUserAgent => ProductName.Replace(" ", string.Empty) + "/" + Forms.ApplicationVersion;

    #endregion

    #region Content Player

    public static string LocalContentPlayerRoot => Path.Combine(ZalvatroCommonDataPath, SignageFolderName);

    /// <summary>
    /// The player root of another computer, reached through its "Signage" share.
    /// </summary>
    public static string NetworkedSignagePath(string computerName)
    {
        var computer = computerName ?? string.Empty;
        if (!computer.StartsWith(Forms.ComputerPrefix, StringComparison.Ordinal))
            computer = Forms.ComputerPrefix + computer;
        return Path.Combine(computer, SignageFolderName);
    }

    public static string BackupPath => Path.Combine(LocalContentPlayerRoot, "Backup");

    public static string DeviceSettingsPath => Path.Combine(LocalContentPlayerRoot, "DeviceSettings.xml");

    public static string DeviceSettingsBackupPath => Path.Combine(BackupPath, "DeviceSettings.xml");

    public static string DeviceStatusPath => Path.Combine(LocalContentPlayerRoot, "DeviceStatus.xml");

    public static string LocalContentPlayerServiceLogPath => Path.Combine(LocalContentPlayerRoot, LogsFolderName);

    public static string LocalContentPlayerServiceLogUploadPath => Path.Combine(LocalContentPlayerServiceLogPath, UploadFolderName);

    public static string NetworkedContentPlayerServiceLogPath(string computerName) =>
        Path.Combine(NetworkedSignagePath(computerName), LogsFolderName);

    #endregion

    #region Channels

    public static string LocalChannelRoot => Path.Combine(LocalContentPlayerRoot, ChannelsFolderName);

    /// <summary>
    /// The folder of a channel, named by its massaged id; null selects the default channel.
    /// </summary>
    public static string LocalChannelPath(string channelId = null) => Path.Combine(LocalChannelRoot, MassageChannelId(channelId));

    public static string LocalContentPath(string channelId = null) => Path.Combine(LocalChannelPath(channelId), ContentFolderName);

    public static string LocalContentCachePath(string channelId = null) => Path.Combine(LocalChannelPath(channelId), CacheFolderName);

    public static string NetworkedContentPath(string computerName, string channelId) =>
        Path.Combine(NetworkedSignagePath(computerName), ChannelsFolderName, MassageChannelId(channelId), ContentFolderName);

    public static string DeploymentPath(string channelId) => Path.Combine(LocalChannelPath(channelId), "Deployment.xml");

    /// <summary>
    /// The encrypted form of <see cref="DeploymentPath"/>, which readers find by changing the extension.
    /// </summary>
    public static string DeploymentEncryptedPath(string channelId) => Path.ChangeExtension(DeploymentPath(channelId), ".bin");

    public static string DeploymentLitePath(string channelId) => Path.Combine(LocalChannelPath(channelId), "DeploymentLite.xml");

    public static string AttributesPath(string channelId) => Path.Combine(LocalChannelPath(channelId), "DeploymentAttributes.xml");

    public static string DeploymentSettingsPath(string channelId = null) => Path.Combine(LocalChannelPath(channelId), "DeploymentSettings.xml");

    public static string DeploymentSettingsBackupPath(string channelId = null) =>
        Path.Combine(BackupPath, ChannelsFolderName, MassageChannelId(channelId), "DeploymentSettings.xml");

    public static string DeploymentStatusPath(string channelId = null) => Path.Combine(LocalChannelPath(channelId), "DeploymentStatus.xml");

    public static string DynamicActivationPath(string channelId) => Path.Combine(LocalChannelPath(channelId), "DynamicActivation.xml");

    public static string CloudManifestPath(string channelId) => Path.Combine(LocalChannelPath(channelId), "CloudManifest.xml");

    #endregion

    #region Deployment manager and push deployments

    public static string LocalDeploymentManagerRoot => Path.Combine(LocalContentPlayerRoot, "DeploymentManager");

    public static string LocalDeploymentManagerChannelRoot => Path.Combine(LocalDeploymentManagerRoot, ChannelsFolderName);

    /// <summary>
    /// The working folder of the service's download cache.
    /// </summary>
    public static string LocalDeploymentManagerCache => Path.Combine(LocalDeploymentManagerRoot, CacheFolderName);

    /// <summary>
    /// Where the service stages a channel's downloads before they are committed to its channel folder.
    /// </summary>
    public static string LocalDeploymentManagerPath(string channelId = null) =>
        Path.Combine(LocalDeploymentManagerChannelRoot, MassageChannelId(channelId));

    public static string LocalDeploymentManagerContentPath(string channelId = null) =>
        Path.Combine(LocalDeploymentManagerPath(channelId), ContentFolderName);

    public static string LocalDeploymentManagerCachePath(string channelId = null) =>
        Path.Combine(LocalDeploymentManagerPath(channelId), CacheFolderName);

    public static string LocalPushDeploymentPath => Path.Combine(LocalContentPlayerRoot, NewDeploymentFolderName);

    public static string LocalPushDeploymentContentPath => Path.Combine(LocalPushDeploymentPath, ContentFolderName);

    public static string PushDeploymentNewDeploymentPath => Path.Combine(LocalPushDeploymentPath, "NewDeployment.xml");

    public static string PushDeploymentNewAttributesPath => Path.Combine(LocalPushDeploymentPath, "DeploymentAttributes.xml");

    public static string NetworkedPushDeploymentPath(string computerName) =>
        Path.Combine(NetworkedSignagePath(computerName), NewDeploymentFolderName);

    public static string NetworkedPushDeploymentContentPath(string computerName) =>
        Path.Combine(NetworkedPushDeploymentPath(computerName), ContentFolderName);

    #endregion

    #region Profiles

    public static string LocalProfileRoot => Path.Combine(LocalContentPlayerRoot, ProfilesFolderName);

    /// <summary>
    /// The folder of a player profile, named by its massaged name; null selects the default profile.
    /// </summary>
    public static string LocalProfilePath(string profileName = null) => Path.Combine(LocalProfileRoot, MassageProfileName(profileName));

    public static string ProfileSettingsPath(string profileName) => Path.Combine(LocalProfilePath(profileName), "ProfileSettings.xml");

    public static string ProfileSettingsBackupPath(string profileName) =>
        Path.Combine(BackupPath, ProfilesFolderName, MassageProfileName(profileName), "ProfileSettings.xml");

    public static string ProfileStatusPath(string profileName) => Path.Combine(LocalProfilePath(profileName), "ProfileStatus.xml");

    public static string LocalContentPlayerProfileLogPath(string profileName = null) => Path.Combine(LocalProfilePath(profileName), LogsFolderName);

    public static string LocalContentPlayerProfileLogUploadPath(string profileName = null) =>
        Path.Combine(LocalContentPlayerProfileLogPath(profileName), UploadFolderName);

    public static string LocalContentPlayerProfileDeploymentInfoPath(string profileName) =>
        Path.Combine(LocalContentPlayerProfileLogPath(profileName), "DeploymentInfoLog.xml");

    #endregion

    #region Channel ids and profile names

    /// <summary>
    /// Trims the id; a null or blank id, or any casing of "(default)", gives "(default)".
    /// </summary>
    public static string MassageChannelId(string channelId) => MassageName(channelId);

    public static bool IsDefaultChannel(string channelId) => MassageChannelId(channelId) == DefaultName;

    /// <summary>
    /// Ids are compared after massaging and without regard to case.
    /// </summary>
    public static bool AreChannelIdsEqual(string channelId1, string channelId2) =>
        string.Equals(MassageChannelId(channelId1), MassageChannelId(channelId2), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Trims the name; a null or blank name, or any casing of "(default)", gives "(default)".
    /// </summary>
    public static string MassageProfileName(string profileName) => MassageName(profileName);

    public static bool IsDefaultProfile(string profileName) => MassageProfileName(profileName) == DefaultName;

    public static bool AreProfileNamesEqual(string profileName1, string profileName2) =>
        string.Equals(MassageProfileName(profileName1), MassageProfileName(profileName2), StringComparison.OrdinalIgnoreCase);

    private static string MassageName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return DefaultName;
        name = name.Trim();
        return string.Equals(name, DefaultName, StringComparison.OrdinalIgnoreCase) ? DefaultName : name;
    }

    #endregion

    #region File kinds

    /// <summary>
    /// Log files other than the interaction and report-data logs count as application logs.
    /// </summary>
    public static bool IsApplicationLog(string filename)
    {
        var name = Path.GetFileName(filename ?? string.Empty);
        return !AuxiliaryLogNames.Any(x => name.StartsWith(x, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// True for a path or URL whose file name ends in .svg or .svgz; any query or fragment is ignored.
    /// </summary>
    public static bool IsSvg(string pathOrUrl)
    {
        if (string.IsNullOrWhiteSpace(pathOrUrl))
            return false;
        var end = pathOrUrl.IndexOfAny(new[] { '?', '#' });
        var path = end >= 0 ? pathOrUrl.Substring(0, end) : pathOrUrl;
        return path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)
            || path.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Looks for an &lt;svg element at the start of a seekable stream and puts the position back,
    /// so the stream can still be read as an image afterwards. Unseekable streams give false.
    /// </summary>
    public static bool IsSvg(Stream stream)
    {
        if (stream == null || !stream.CanSeek || !stream.CanRead)
            return false;

        var position = stream.Position;
        try
        {
            var buffer = new byte[1024];
            var count = 0;
            int read;
            while (count < buffer.Length && (read = stream.Read(buffer, count, buffer.Length - count)) > 0)
                count += read;

            var text = Encoding.UTF8.GetString(buffer, 0, count).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            return text.StartsWith("<", StringComparison.Ordinal)
                && text.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        finally
        {
            stream.Position = position;
        }
    }

    #endregion
}
