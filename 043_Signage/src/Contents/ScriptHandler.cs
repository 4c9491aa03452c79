/*
 * Interprets script statements aimed at a content player by matching the method name and
 * forwarding the arguments to the player or to helper script handlers. Execute returns false for
 * unknown methods or wrong argument counts and logs a warning; otherwise it returns the target's
 * result, or true. Url and UrlAsync share UrlFromArgs, which parses option arguments. ParseCanWrap
 * is a public helper that reads a wrap option from an argument list.
 */
using System;
using System.Linq;
using ContentManager.DataModel;
using Signage.Scripts;

namespace Signage.Contents;

internal class ScriptHandler
{
    private readonly ContentPlayer _player;
    private readonly Signage.Playlists.PlayReason _reason;

    public ScriptHandler(ContentPlayer player, Signage.Playlists.PlayReason reason)
    {
        _player = player;
        // Reason must be non-null; it is passed on to the playlist handler for ExecuteCommand.
        _reason = reason ?? throw new ArgumentNullException(nameof(reason));
    }

    public bool Execute(ScriptStatement statement)
    {
        if (statement.MethodEquals(nameof(ContentPlayer.SetArgument)))
        {
            // SetArgument needs exactly two arguments, which are passed as the player's first and
            // second parameters.
            if (statement.ArgCountEquals(2))
            {
                return _player.SetArgument(statement.Args![0], statement.Args![1]);
            }
            else
            {
                Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to SetArgument.");
                return false;
            }
        }

        if (statement.MethodEquals("Print"))
        {
            return _player.PrintFromScript(statement.Args);
        }

        if (statement.MethodEquals("ExecuteCommand"))
        {
            Logging.Logger.Warn("Content.ExecuteCommand has been deprecated. Please use Player.ExecuteCommand instead.");
            // Still forwarded, to the playlist player reached through the host region's template
            // player.
            return new Signage.Playlists.PlaylistPlayerScriptHandler(_player.HostRegionPlayer.TemplatePlayer.PlaylistPlayer, _reason).ExecuteCommand(statement.Args);
        }

        // With an active content feed player, the seek goes to it.
        if (statement.MethodEquals("Seek"))
        {
            var contentFeedPlayer = _player.HostRegionPlayer?.ActiveContentFeedPlayer;
            if (contentFeedPlayer != null)
            {
                return new ContentFeedPlayerScriptHandler(contentFeedPlayer).ExecuteContentFeedSeek(statement);
            }
            else
            {
                return _player.Seek(statement);
            }
        }

        if (statement.MethodEquals("Url"))
        {
            var url = UrlFromArgs(statement.Args);

            if (url is null)
            {
                Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to Url.");
                return false;
            }

            // Url and UrlAsync differ only in calling AccessUrl or AccessUrlAsync. Both report
            // success once the URL is handed over.
            _player.AccessUrl(url);
            return true;
        }

        if (statement.MethodEquals("UrlAsync"))
        {
            var url = UrlFromArgs(statement.Args);

            if (url is null)
            {
                Logging.Logger.Warn("ContentPlayer: Incorrect number of arguments passed to UrlAsync.");
                return false;
            }

            _player.AccessUrlAsync(url);
            return true;
        }

        Logging.Logger.WarnFormat("ContentPlayer: didn't understand script invocation \"{0}\".", statement.Method);
        return false;
    }

    /// <summary>
    /// The first argument is the URL. Later ones are case-insensitive method=, username= or
    /// password= options, so {"page", "method=post", "username=u"} sets Post and the username u.
    /// Unknown options are logged and skipped. Null means no URL was given.
    /// </summary>
    private DynamicUrl? UrlFromArgs(string[]? args)
    {
        if (args is null || args.Length < 1)
        {
            return null;
        }

        var result = new DynamicUrl(args[0]);
        foreach (
            var arg in
            args.Skip(1))
        {
            if (arg.StartsWith("method=", StringComparison.CurrentCultureIgnoreCase))
            {
                var maybeMethod = RequestMethodFromString(arg["method=".Length..]);

                if (maybeMethod is not null)
                {
                    result.Method = maybeMethod.Value;
                }
                else
                {
                    Logging.Logger.Warn("UrlFromScriptArgs: didn't understand method \"" + arg + "\". Ignoring.");
                }
            }
            else if (arg.StartsWith("username=", StringComparison.CurrentCultureIgnoreCase))
            {
                result.Username = arg["username=".Length..];
            }
            else if (arg.StartsWith("password=", StringComparison.CurrentCultureIgnoreCase))
            {
                result.Password = arg["password=".Length..];
            }
            else
            {
                Logging.Logger.Warn("UrlFromScriptArgs: didn't understand arg \"" + arg + "\". Ignoring.");
            }
        }

        return result;
    }

    public const string SeekDirectionFirst = "first";
    public const string SeekDirectionLast = "last";
    public const string SeekDirectionPrevious = "prev";
    public const string SeekDirectionBack = "back";
    public const string SeekDirectionRewind = "rew";
    public const string SeekDirectionNext = "next";
    public const string SeekDirectionForth = "forth";
    public const string SeekDirectionForward = "ff";

    /// <summary>
    /// Looks for wrap= options after the first argument, and the last parsable one wins, so
    /// {"next", "wrap=false"} gives false. Unparsable values are logged and leave any earlier
    /// value; with none, the default is returned.
    /// </summary>
    public static bool ParseCanWrap(string[] args, bool defaultValue)
    {
        bool? canWrap = null;
        foreach (var arg in args.Skip(1))
        {
            if (arg.StartsWith("wrap=", StringComparison.CurrentCultureIgnoreCase))
            {
                var canWrapStr = arg["wrap=".Length..];

                if (bool.TryParse(canWrapStr, out var value))
                    canWrap = value;
                else
                    Logging.Logger.Warn("Didn't understand wrap argument \"" + canWrapStr + "\". Using default value.");
            }
        }

        if (canWrap == null)
        {
            canWrap = defaultValue;
        }

        return canWrap.Value;
    }

    /// <summary>
    /// "search" and "webdav" both map to WebDAV. Matching ignores case, and unknown names give null
    /// for the caller to log.
    /// </summary>
    private static DynamicUrl.RequestMethod? RequestMethodFromString(string method)
    {
        switch (method.ToLower())
        {
            case "get":
                return DynamicUrl.RequestMethod.Get;
            case "post":
                return DynamicUrl.RequestMethod.Post;
            case "search":
            case "webdav":
                return DynamicUrl.RequestMethod.WebDAV;
            case "sql":
                return DynamicUrl.RequestMethod.Sql;
            default:
                return null;
        }
    }
}
