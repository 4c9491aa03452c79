/*
 * Runs each statement of a parsed script against the player it targets, resolved relative to the
 * player the executor was created with. The constructor walks from that contextual player up its
 * hosting chain (content to region to template to playlist; a playlist yields its template) and
 * keeps whichever links exist, leaving lower levels null. Execute asks the parser for its
 * statements and dispatches each by its target word to content, region, template, playlist or
 * plugin handling. A statement whose player can't be resolved is logged and skipped; its false
 * result is discarded, so later statements still run.
 */
using System;

using Signage.Contents;
using Signage.Playlists;
using Signage.Templates;

namespace Signage.Scripts
{
    class ScriptExecutor
    {
        private readonly ScriptParser _parser;
        private readonly ContentPlayer _contentPlayer;
        /// <summary>
        /// Null when the context is a template or playlist player, so region and content statements
        /// then need an index naming a region.
        /// </summary>
        private Signage.Regions.RegionPlayer _regionPlayer;
        private readonly TemplatePlayer _templatePlayer;
        private readonly PlaylistPlayer _playlistPlayer;
        private readonly PlayReason _reason;

        #region Tokens

        private const string TemplateToken = "template";
        private const string RegionToken = "region";
        private const string ContentToken = "content";
        private const string PlayerToken = "player";
        private const string PluginToken = "plugin";

        #endregion Tokens

        public ScriptExecutor(
            string script,
            ZalvaTro.Contracts.Players.IAnyPlayer player,
            ZalvaTro.Download.LiveData.LiveDataContainer container,
            PlayReason reason)
        {
            // A null player is rejected before anything else, including before the script is
            // parsed.
            if (player is null) throw new ArgumentNullException(paramName: PlayerToken);

            _parser = new ScriptParser(script, container);
            _reason = reason ?? throw new ArgumentNullException(nameof(reason));

            // By evaluating the context, we ascertain which players are available within the context.

            if (player is ContentPlayer cp)
            {
                _contentPlayer = cp;
                _regionPlayer = _contentPlayer.HostRegionPlayer;
                _templatePlayer = _regionPlayer.TemplatePlayer;
                _playlistPlayer = _templatePlayer.PlaylistPlayer;
            }
            else if (player is Signage.Regions.RegionPlayer rp)
            {
                _contentPlayer = null;
                _regionPlayer = rp;
                _templatePlayer = _regionPlayer.TemplatePlayer;
                _playlistPlayer = _templatePlayer.PlaylistPlayer;
            }
            else if (player is TemplatePlayer tp)
            {
                _contentPlayer = null;
                _regionPlayer = null;
                _templatePlayer = tp;
                _playlistPlayer = _templatePlayer.PlaylistPlayer;
            }
            else if (player is PlaylistPlayer pp)
            {
                _contentPlayer = null;
                _regionPlayer = null;
                _playlistPlayer = pp;
                // From a playlist the walk goes sideways to its template; the region and content
                // levels stay null.
                _templatePlayer = _playlistPlayer.TemplatePlayer;
            }
            else
            {
                // Any other player type gives an executor with no resolvable targets; every
                // statement then logs an error and is skipped.
                _contentPlayer = null;
                _regionPlayer = null;
                _templatePlayer = null;
                _playlistPlayer = null;
            }
        }

        public void Execute()
        {
            // Statements run in script order; the per-statement result is ignored, so one failure
            // doesn't stop the rest.
            foreach (var statement in _parser.Script) ExecuteStatement(statement);
        }

        private bool ExecuteStatement(ScriptStatement statement)
        {
            // Targets are matched case-insensitively, so "Content" and "CONTENT" both reach the
            // content branch.
            switch (statement.Target.ToLowerInvariant())
            {
                case ContentToken:
                    {
                        return ExecuteOnContentPlayer(statement);
                    }
                case RegionToken:
                    {
                        return ExecuteOnRegionPlayer(statement);
                    }
                case TemplateToken:
                    {
                        return ExecuteOnTemplatePlayer(statement);
                    }
                case PlayerToken:
                    {
                        return ExecuteOnPlaylistPlayer(statement);
                    }

                case PluginToken:
                    {
                        return ExecuteOnPlugin(statement);
                    }

                default:
                    {
                        // Unknown targets are only warned about, not thrown, so a typo skips just
                        // that line.
                        Logging.Logger.WarnFormat(
                            "ScriptExecutor: Did not understand target \"{0}\".", 
                            statement.Target);
                        return false;
                    }
            } // switch
        }

        /// <summary>
        /// With no index the contextual region's active content is targeted; with an index, the
        /// named region in the template is looked up first. For example, index "Header" runs the
        /// statement on whatever content region "Header" is currently playing.
        /// </summary>
        private bool ExecuteOnContentPlayer(ScriptStatement statement)
        {
            ContentPlayer cp;
            if (string.IsNullOrEmpty(statement.Index))
            {
                if (_regionPlayer == null)
                {
                    Logging.Logger.Error("ScriptExecutor: Script referred to region, but region couldn't be derived from contextual player. Ignoring.");
                    return false;
                }
                cp = _regionPlayer.ActiveContentPlayer;
            }
            else
            {
                if (_templatePlayer == null)
                {
                    Logging.Logger.Error("ScriptExecutor: Script referred to region, but region couldn't be derived from contextual player. Ignoring.");
                    return false;
                }
                var rp = _templatePlayer.RegionPlayerByRegionName(statement.Index);
                if (rp == null)
                {
                    Logging.Logger.WarnFormat(
                        "Couldn't find region player for region named \"{0}\".", 
                        statement.Index);
                    return false;
                }
                cp = rp.ActiveContentPlayer;
            }

            // A region may exist without playing anything, so a null active content player is a
            // normal skip.
            if (cp == null)
            {
                Logging.Logger.Warn("Script was to be executed on content, but active content player was null.");
                return false;
            }

            return cp.ExecuteScript(statement, _reason);
        }

        /// <summary>
        /// An index overrides the contextual region; without one the region the executor was built
        /// from is used, if any.
        /// </summary>
        private bool ExecuteOnRegionPlayer(ScriptStatement statement)
        {
            var regionPlayer = _regionPlayer;
            if (!string.IsNullOrEmpty(statement.Index))
            {
                if (_templatePlayer == null)
                {
                    Logging.Logger.Error("ScriptExecutor: Script referred to region, but region couldn't be derived from contextual player. Ignoring.");
                    return false;
                }
                var rp = _templatePlayer.RegionPlayerByRegionName(statement.Index);
                if (rp == null)
                {
                    Logging.Logger.Warn("Couldn't find region player for region named \"" + statement.Index + "\"");
                    return false;
                }
                regionPlayer = rp;
            }

            if (regionPlayer == null)
            {
                Logging.Logger.Error("ScriptExecutor: Script referred to region, but region couldn't be derived from contextual player. Ignoring.");
                return false;
            }

            // Unlike the other targets, the region player is not given the play reason.
            return regionPlayer.ExecuteScript(statement);
        }

        private bool ExecuteOnTemplatePlayer(ScriptStatement statement)
        {
            if (_templatePlayer == null)
            {
                Logging.Logger.Error("ScriptExecutor: Script referred to template, but template couldn't be derived from contextual player. Ignoring.");
                return false;
            }

            return _templatePlayer.ExecuteScript(statement, _reason);
        }

        private bool ExecuteOnPlaylistPlayer(ScriptStatement statement)
        {
            if (_playlistPlayer == null)
            {
                Logging.Logger.Error("ScriptExecutor: Script referred to playlist, but playlist couldn't be derived from contextual player. Ignoring.");
                return false;
            }

            return _playlistPlayer.ExecuteScript(statement, _reason);
        }

        private bool ExecuteOnPlugin(ScriptStatement statement)
        {
            if (_playlistPlayer == null)
            {
                Logging.Logger.Error("ScriptExecutor: Script referred to playlist, but playlist couldn't be derived from contextual player. Ignoring.");
                return false;
            }
            // Plugin statements are routed through the playlist player, so they need the same
            // playlist context as "player" statements.
            return _playlistPlayer.ExecuteScriptForPlugin(statement);
        }
    }
}
