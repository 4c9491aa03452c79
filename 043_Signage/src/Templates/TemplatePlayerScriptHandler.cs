/*
 * Interprets parsed script statements against one template player. Execute matches the statement's
 * method name against a fixed list and hands it to a handler that checks the argument count,
 * resolves any named region and applies the change. Region setters are delegated to a fresh
 * RegionPlayerScriptHandler, which parses the value. Clear commands reset region or template
 * runtime properties directly, and one-argument SetWidth and SetHeight parse here and write the
 * template's own size. Content commands go to the template player, SetArgument goes to a region's
 * active content player, and Restart goes to the playlist player or a region. Bad argument counts,
 * unknown regions and unknown methods are logged and reported as false rather than thrown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using ContentManager.DataModel;
using static Logging;
using Signage.Playlists;
using Signage.Regions;
using Signage.Scripts;

namespace Signage.Templates
{
    /// <summary>
    /// Holds no state beyond the player and the reason, so each result depends only on the player's
    /// current regions and properties.
    /// </summary>
    internal class TemplatePlayerScriptHandler
    {
        private readonly TemplatePlayer _player;
        /// <summary>
        /// Used only by Restart, which hands it back to the playlist player when replaying this
        /// template.
        /// </summary>
        private readonly PlayReason _reason;

        /// <summary>
        /// Read through the player on each access, so it reflects whatever property set the player
        /// currently exposes.
        /// </summary>
        private TemplatePlayerPropertySet RuntimeProperties { get { return _player.RuntimeProperties; } }

        public TemplatePlayerScriptHandler(TemplatePlayer player, PlayReason reason)
        {
            _player = player;
            // The reason is required up front, so Restart never passes null to the playlist
            // player; the player is stored as given.
            _reason = reason ?? throw new ArgumentNullException(nameof(reason));
        }

        /// <summary>
        /// Returns true when the command was understood and applied, and false otherwise; by the
        /// time false is returned, a message has already been logged in every branch shown here.
        /// </summary>
        internal bool Execute(ScriptStatement statement)
        {
            // Names are tested one after another and the first match wins, so a new command needs
            // only another branch placed before the fallback warning.
            if (statement.MethodEquals("PlayContent"))
            {
                return HandlePlayContent(statement);
            }
            if(statement.MethodEquals("SetCanSize"))
            {
                return HandleSetCanSize(statement);
            }
            if (statement.MethodEquals("SetCanZoom"))
            {
                return HandleSetCanZoom(statement);
            }
            if (statement.MethodEquals("SetCanRotate"))
            {
                return HandleSetCanRotate(statement);
            }
            if (statement.MethodEquals("SetCanDrag"))
            {
                return HandleSetCanDrag(statement);
            }
            if (statement.MethodEquals("SetLeft"))
            {
                return HandleSetLeft(statement);
            }
            if (statement.MethodEquals("SetRight"))
            {
                return HandleSetRight(statement);
            }
            if (statement.MethodEquals("SetTop"))
            {
                return HandleSetTop(statement);
            }
            if (statement.MethodEquals("SetBottom"))
            {
                return HandleSetBottom(statement);
            }
            if (statement.MethodEquals("SetWidth"))
            {
                return HandleSetWidth(statement);
            }
            if (statement.MethodEquals("SetHeight"))
            {
                return HandleSetHeight(statement);
            }
            if (statement.MethodEquals("SetAngle"))
            {
                return HandleSetAngle(statement);
            }
            if (statement.MethodEquals("SetLinearVelocity"))
            {
                return HandleSetLinearVelocity(statement);
            }
            if (statement.MethodEquals("SetAngularVelocity"))
            {
                return HandleSetAngularVelocity(statement);
            }
            if (statement.MethodEquals("SetZIndex"))
            {
                return HandleSetZIndex(statement);
            }
            if (statement.MethodEquals("ClearLeft"))
            {
                return HandleClearLeft(statement);
            }
            if (statement.MethodEquals("ClearRight"))
            {
                return HandleClearRight(statement);
            }
            if (statement.MethodEquals("ClearTop"))
            {
                return HandleClearTop(statement);
            }
            if (statement.MethodEquals("ClearBottom"))
            {
                return HandleClearBottom(statement);
            }
            if (statement.MethodEquals("ClearWidth"))
            {
                return HandleClearWidth(statement);
            }
            if (statement.MethodEquals("ClearHeight"))
            {
                return HandleClearHeight(statement);
            }
            if (statement.MethodEquals("ClearAngle"))
            {
                return HandleClearAngle(statement);
            }
            if (statement.MethodEquals("ClearZIndex"))
            {
                return HandleClearZIndex(statement);
            }
            if (statement.MethodEquals("SetArgument"))
            {
                return HandleSetArgument(statement);
            }
            if (statement.MethodEquals("PushContent"))
            {
                return HandlePushContent(statement);
            }
            if (statement.MethodEquals("PopContent"))
            {
                // Handled inline: the arguments are not examined, and the player's own result is
                // returned.
                return _player.PopContent();
            }
            if (statement.MethodEquals("Restart"))
            {
                return HandleRestart(statement);
            }

            // Reached only when no name matched; the statement is skipped with a warning, not an
            // exception.
            Logger.WarnFormat("Content player didn't understand script invocation \"{0}\".", statement.Method);
            return false;
        }

        /// <summary>
        /// Accepts two or three arguments. The first two go straight to the player, and the
        /// optional third is a variable prefix.
        /// </summary>
        private bool HandlePlayContent(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2) || statement.ArgCountEquals(3))
            {
                // With exactly two arguments the prefix is null, e.g. PlayContent(a, b) forwards
                // (a, b, null).
                string variablePrefix = statement.ArgCountEquals(3) ? statement.Args[2] : null;

                return _player.PlayContent(statement.Args[0], statement.Args[1], variablePrefix);
            }
            Logger.Warn("Incorrect number of arguments passed to PlayContent");
            return false;
        }

        /// <summary>
        /// Pattern shared by the two-argument region setters. The first argument names the region,
        /// and the second is the raw value string that RegionPlayerScriptHandler parses and
        /// applies; its result becomes this command's result.
        /// </summary>
        private bool HandleSetCanSize(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];

                // A null return means the template has no region of that name, so the command
                // fails without touching any region.
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set CanSize. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                // A new wrapper is built per call, so nothing carries over between statements.
                return new RegionPlayerScriptHandler(region).SetCanSize(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetCanSize");
            return false;
        }

        /// <summary>
        /// Same shape as SetCanSize: the region name, then the value for CanZoom.
        /// </summary>
        private bool HandleSetCanZoom(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];

                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set CanZoom. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetCanZoom(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetCanZoom");
            return false;
        }

        /// <summary>
        /// Same shape again: the region name, then the CanRotate value, which the region script
        /// handler parses.
        /// </summary>
        private bool HandleSetCanRotate(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set CanRotate. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetCanRotate(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetCanRotate.");
            return false;
        }

        /// <summary>
        /// The region name, then the CanDrag value, which is parsed and applied by the region
        /// script handler.
        /// </summary>
        private bool HandleSetCanDrag(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set CanDrag. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetCanDrag(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetCanDrag.");
            return false;
        }

        /// <summary>
        /// The region name, then the left value string; parsing stays in the region script handler,
        /// so a bad value fails there.
        /// </summary>
        private bool HandleSetLeft(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set Left. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetLeft(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetLeft");
            return false;
        }

        /// <summary>
        /// Same as SetLeft, for the right value.
        /// </summary>
        private bool HandleSetRight(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set Right. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetRight(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetRight");
            return false;
        }

        /// <summary>
        /// Same as SetLeft, for the top value.
        /// </summary>
        private bool HandleSetTop(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set Top. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetTop(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetTop");
            return false;
        }

        /// <summary>
        /// Same as SetLeft, for the bottom value.
        /// </summary>
        private bool HandleSetBottom(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set Bottom. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetBottom(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetBottom");
            return false;
        }

        /// <summary>
        /// Overloaded by argument count: one argument sets the template's own runtime width, two
        /// set a named region's width, and any other count fails.
        /// </summary>
        private bool HandleSetWidth(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(1))
            {
                string widthString = statement.Args[0];

                double width;
                // Uses invariant culture with thousands separators and exponents allowed, whatever
                // the device's locale: "1,920.5" yields 1920.5 and "1.92e3" yields 1920.
                if (!double.TryParse(widthString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out width))
                {
                    Logger.Warn("Script error. Unable to set width. Argument value \"" + widthString + "\" not understood.");
                    return false;
                }
                
                // Writes the runtime value only. OriginalWidth is untouched so ClearWidth can
                // still restore it, and PropertyChanged fires only if the width changed.
                RuntimeProperties.Width = width;

                return true;
            }
            // Two arguments: the region name plus the value, which the region script handler
            // parses instead of this method.
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set Width. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetWidth(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetWidth");
            return false;
        }

        /// <summary>
        /// Mirrors SetWidth for height: one argument targets the template, and two target a region.
        /// </summary>
        private bool HandleSetHeight(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(1))
            {
                string heightString = statement.Args[0];

                double height;
                // Same invariant parsing as for width, e.g. "1,080" yields 1080.
                if (!double.TryParse(heightString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out height))
                {
                    Logger.Warn("Script error. Unable to set Height. Argument value \"" + heightString + "\" not understood.");
                    return false;
                }
                
                // Leaves OriginalHeight intact so ClearHeight can restore it.
                RuntimeProperties.Height = height;

                return true;
            }
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set Height. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetHeight(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetHeight");
            return false;
        }

        /// <summary>
        /// The region name, then the angle string, which is passed unparsed to the region script
        /// handler.
        /// </summary>
        private bool HandleSetAngle(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set Angle. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetAngle(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetAngle");
            return false;
        }

        /// <summary>
        /// Needs exactly three arguments: the region name and two value strings, which are passed
        /// in script order to the region script handler.
        /// </summary>
        private bool HandleSetLinearVelocity(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(3))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set LinearVelocity. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetLinearVelocity(statement.Args[1], statement.Args[2]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetLinearVelocity");
            return false;
        }

        /// <summary>
        /// The region name, then a single value string for the angular velocity.
        /// </summary>
        private bool HandleSetAngularVelocity(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set AngularVelocity. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetAngularVelocity(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetAngularVelocity");
            return false;
        }

        /// <summary>
        /// The region name, then the z-index string, which the region script handler parses.
        /// </summary>
        private bool HandleSetZIndex(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2))
            {
                string videoRegionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to set ZIndex. Region \"{0}\" not found.", videoRegionName);
                    return false;
                }

                return new RegionPlayerScriptHandler(region).SetZIndex(statement.Args[1]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetZIndex");
            return false;
        }

        /// <summary>
        /// The clear commands take only a region name and call the region's runtime property set
        /// directly. No value is parsed, so the only failures are a wrong argument count and an
        /// unknown region.
        /// </summary>
        private bool HandleClearLeft(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(1))
            {
                string regionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(regionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to clear Left. Region \"{0}\" not found.", regionName);
                    return false;
                }

                // What Left is reset to is decided by the region's property set.
                region.RuntimeProperties.ClearLeft();
                return true;
            }
            Logger.Warn("Incorrect number of arguments passed to ClearLeft");
            return false;
        }

        /// <summary>
        /// Same as ClearLeft, for the right value.
        /// </summary>
        private bool HandleClearRight(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(1))
            {
                string regionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(regionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to clear Right. Region \"{0}\" not found.", regionName);
                    return false;
                }

                region.RuntimeProperties.ClearRight();
                return true;
            }
            Logger.Warn("Incorrect number of arguments passed to ClearRight");
            return false;
        }

        /// <summary>
        /// Same as ClearLeft, for the top value.
        /// </summary>
        private bool HandleClearTop(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(1))
            {
                string regionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(regionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to clear Top. Region \"{0}\" not found.", regionName);
                    return false;
                }

                region.RuntimeProperties.ClearTop();
                return true;
            }
            Logger.Warn("Incorrect number of arguments passed to ClearTop");
            return false;
        }

        /// <summary>
        /// Same as ClearLeft, for the bottom value.
        /// </summary>
        private bool HandleClearBottom(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(1))
            {
                string regionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(regionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to clear Bottom. Region \"{0}\" not found.", regionName);
                    return false;
                }

                region.RuntimeProperties.ClearBottom();
                return true;
            }
            Logger.Warn("Incorrect number of arguments passed to ClearBottom");
            return false;
        }

        /// <summary>
        /// Zero arguments reset the template's own width to OriginalWidth; one argument resets the
        /// named region's width instead.
        /// </summary>
        private bool HandleClearWidth(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(0))
            {
                // Uses the same property set object that RuntimeProperties returns.
                _player.RuntimeProperties.ClearWidth();
                return true;
            }
            if (statement.ArgCountEquals(1))
            {
                string regionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(regionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to clear Width. Region \"{0}\" not found.", regionName);
                    return false;
                }

                region.RuntimeProperties.ClearWidth();
                return true;
            }
            Logger.Warn("Incorrect number of arguments passed to ClearWidth");
            return false;
        }

        /// <summary>
        /// Mirrors ClearWidth: zero arguments target the template's height, and one targets the
        /// named region.
        /// </summary>
        private bool HandleClearHeight(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(0))
            {
                _player.RuntimeProperties.ClearHeight();
                return true;
            }
            if (statement.ArgCountEquals(1))
            {
                string regionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(regionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to clear Height. Region \"{0}\" not found.", regionName);
                    return false;
                }

                region.RuntimeProperties.ClearHeight();
                return true;
            }
            Logger.Warn("Incorrect number of arguments passed to ClearHeight");
            return false;
        }

        /// <summary>
        /// Takes a region name only; unlike width and height, there is no template-level form.
        /// </summary>
        private bool HandleClearAngle(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(1))
            {
                string regionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(regionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to clear Angle. Region \"{0}\" not found.", regionName);
                    return false;
                }

                region.RuntimeProperties.ClearAngle();
                return true;
            }
            Logger.Warn("Incorrect number of arguments passed to ClearAngle");
            return false;
        }

        /// <summary>
        /// Takes a region name only, and the reset is done by the region's property set.
        /// </summary>
        private bool HandleClearZIndex(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(1))
            {
                string regionName = statement.Args[0];
                RegionPlayer region = _player.RegionPlayerByRegionName(regionName);
                if (region == null)
                {
                    Logger.WarnFormat("Script error. Unable to clear ZIndex. Region \"{0}\" not found.", regionName);
                    return false;
                }

                region.RuntimeProperties.ClearZIndex();
                return true;
            }
            Logger.Warn("Incorrect number of arguments passed to ClearZIndex");
            return false;
        }

        /// <summary>
        /// The argument order differs from the setters: content name, region name, then two strings
        /// passed unchanged to the content player's SetArgument.
        /// </summary>
        private bool HandleSetArgument(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(4))
            {
                string videoRegionName = statement.Args[1];
                RegionPlayer region = _player.RegionPlayerByRegionName(videoRegionName);
                if (region == null)
                {
                    // Unlike the other handlers, an unknown region here is logged as an error
                    // rather than a warning.
                    Logger.Error("Script error. Unable to set argument. Region \"" + videoRegionName + "\" not found.");
                    return false;
                }
                // The region must currently be playing something; an idle region fails the
                // command.
                if (region.ActiveContentPlayer == null)
                {
                    Logger.Warn("Unable to send SetArgument to region. Player is not playing content.");
                    return false;
                }

                string contentName = statement.Args[0];
                // The strings are delivered only if the active content has the given name,
                // compared ignoring case under invariant culture, e.g. "Promo" matches "PROMO".
                if (!string.Equals(region.ActiveContentPlayer.Content.Name, contentName,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Warn("Unable to send SetArgument to content. Player is not playing content named '" + contentName + "'.");
                    return false;
                }

                // The result comes from the content player, so it decides whether the argument was
                // accepted.
                return region.ActiveContentPlayer.SetArgument(statement.Args[2], statement.Args[3]);
            }
            Logger.Warn("Incorrect number of arguments passed to SetArgument");
            return false;
        }

        /// <summary>
        /// Same argument layout as PlayContent, with an optional third prefix, but forwards to
        /// PushContent.
        /// </summary>
        private bool HandlePushContent(ScriptStatement statement)
        {
            if (statement.ArgCountEquals(2) || statement.ArgCountEquals(3))
            {
                string variablePrefix = statement.ArgCountEquals(3) ? statement.Args[2] : null;

                return _player.PushContent(statement.Args[0], statement.Args[1], variablePrefix);
            }
            Logger.Warn("Incorrect number of arguments passed to PushContent");
            return false;
        }

        /// <summary>
        /// Zero arguments replay the whole template through the playlist player. One or more
        /// arguments restart a named region's sequence, and any arguments after the first are
        /// ignored.
        /// </summary>
        private bool HandleRestart(ScriptStatement statement)
        {
            if (statement.Args.Length == 0)
            {
                // With no arg: Restart this template.

                var newAddress = new ContentAddress(Guid.Empty);
                // Replays through the playlist player with the reason given to the constructor;
                // this branch returns true once the call returns.
                _player.PlaylistPlayer.PlaySpecificTemplate(newAddress, _reason);

                return true;
            }
            else
            {
                // With an arg: Restart a specific region.

                string primaryRegionName = statement.Args.First(); 
                RegionPlayer primaryRegionPlayer = null;
                // The lookup here uses TryGetRegionPlayer rather than RegionPlayerByRegionName; a
                // miss logs the current template and fails.
                if (_player.TryGetRegionPlayer(primaryRegionName, out primaryRegionPlayer))
                {
                    primaryRegionPlayer.RestartSequence();
                    return true;
                }
                else
                {
                    Logger.WarnFormat("Unable to find a region with name \"{0}\" in the current template \"{1}\". Ignoring script command.", primaryRegionName, _player.ScheduledTemplate);
                    return false;
                }
            }
        }
    }
}
