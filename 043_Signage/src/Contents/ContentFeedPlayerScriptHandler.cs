/*
 * Carries out a Seek script statement on a content feed player: the first argument picks the
 * direction, the arguments also give a wrap flag, and the player's next CanWrapNeeded request is
 * answered with that flag through a one-shot handler.
 */
using ContentManager.Util;
using Signage.ContentSets;
using Signage.Scripts;

namespace Signage.Contents;

internal class ContentFeedPlayerScriptHandler
{
    private ContentFeedPlayer Player { get; }

    private bool CanWrap { get; set; }

    public ContentFeedPlayerScriptHandler(ContentFeedPlayer cfp)
    {
        Player = cfp;
    }

    public bool ExecuteContentFeedSeek(ScriptStatement statement)
    {
        if (statement.ArgCountEquals(0))
        {
            Logging.Logger.Warn("ContentFeedPlayerScriptHandler: Incorrect number of arguments passed to Seek.");
            return false;
        }

        var seekType = statement.Args[0];
        CanWrap = ScriptHandler.ParseCanWrap(statement.Args, true);
        // The subscription is made before the direction is checked, so it also happens for an
        // argument the switch ignores.
        Player.CanWrapNeeded += ContentFeedPlayer_CanWrapNeeded;

        // Lower-casing makes matching case-insensitive, so "NEXT" advances like "ff".
        switch (seekType.ToLowerInvariant())
        {
            // Rewind.
            case "prev":
            case "back":
            case "rew":
                Player.Rewind();
                return true;

            // Fast forward.
            case "next":
            case "forth":
            case "ff":
                Player.Advance();
                return true;

            default:
                Logging.Logger.WarnFormat("ContentFeedPlayerScriptHandler: Didn't understand Seek argument \"{0}\". Ignoring request.", seekType);
                return false;
        }
    }

    /// <summary>
    /// The handler removes itself before answering, so each Seek answers only one request.
    /// </summary>
    private void ContentFeedPlayer_CanWrapNeeded(object sender, FieldEventArgs<bool> e)
    {
        ((ContentSetPlayer)sender).CanWrapNeeded -= ContentFeedPlayer_CanWrapNeeded;
        e.Value = CanWrap;
    }
}
