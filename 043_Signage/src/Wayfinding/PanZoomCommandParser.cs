/*
 * Turns one parsed script statement into a pan or zoom command, or reports that it cannot.
 * TryCreate stores the statement, matches its method name against every PanZoomCommandAction (bare
 * or with an "Animated" prefix), then hands off to the creator for that action. Each creator
 * checks how many bare arguments there are before reading them by position, and logs a warning and
 * fails on a bad count or value. For animated commands only, the named "duration" and "easing"
 * arguments are then applied to the finished command. Per-call state lives in fields, so each
 * TryCreate call overwrites what the last one left.
 */
using System;
using System.Globalization;
using ZalvaTro.Base;
using static Logging;
using Signage.Scripts;

namespace Signage.Wayfinding
{
    /// <summary>
    /// This internal class creates <see cref="PanZoomCommand"/> objects from <see cref="ScriptStatement"/>
    /// objects, using its <see cref="TryCreate"/> method.
    /// </summary>
    internal class PanZoomCommandParser
    {
        /// <summary>
        /// Set at the start of each TryCreate call and read by every helper below, so the helpers
        /// are only meaningful while a TryCreate call is running.
        /// </summary>
        private ScriptStatement _statement;
        /// <summary>
        /// Written by TryParseCommandType and read by the dispatch switch in TryCreate within the
        /// same call.
        /// </summary>
        private PanZoomCommandAction _commandType;
        /// <summary>
        /// True when the method name carried the "Animated" prefix; TryCreate copies it onto the
        /// command and uses it to decide whether duration and easing are parsed.
        /// </summary>
        private bool _isAnimated;

        /// <summary>
        /// Script method names for each action, compared without regard to case; the same names
        /// with "Animated" in front select the animated form.
        /// </summary>
        private const string CommandNameScaleToFit = "ScaleToFit";
        private const string CommandNamePanTo = "PanTo";
        private const string CommandNamePanToBreadcrumb = "PanToBreadcrumb";
        private const string CommandNameZoomAboutPoint = "ZoomAboutPoint";
        private const string CommandNameZoomBy = "ZoomBy";
        private const string CommandNameZoomTo = "ZoomTo";
        private const string CommandNameZoomToPoint = "ZoomToPoint";
        private const string CommandNameZoomToBreadcrumb = "ZoomToBreadcrumb";
        private const string CommandNameZoomToRect = "ZoomToRect";

        /// <summary>
        /// Constructor
        /// </summary>
        public PanZoomCommandParser()
        {
        }

        /// <summary>
        /// Maps an action to its script name. TryParseCommandType calls this for every member of
        /// the enum, so each member needs a case here.
        /// </summary>
        private static string CommandNameFromType(PanZoomCommandAction commandType)
        {
            switch (commandType)
            {
                case PanZoomCommandAction.ScaleToFit:
                    return CommandNameScaleToFit;
                case PanZoomCommandAction.PanTo:
                    return CommandNamePanTo;
                case PanZoomCommandAction.PanToBreadcrumb:
                    return CommandNamePanToBreadcrumb;
                case PanZoomCommandAction.ZoomAboutPoint:
                    return CommandNameZoomAboutPoint;
                case PanZoomCommandAction.ZoomBy:
                    return CommandNameZoomBy;
                case PanZoomCommandAction.ZoomTo:
                    return CommandNameZoomTo;
                case PanZoomCommandAction.ZoomToPoint:
                    return CommandNameZoomToPoint;
                case PanZoomCommandAction.ZoomToBreadcrumb:
                    return CommandNameZoomToBreadcrumb;
                case PanZoomCommandAction.ZoomToRect:
                    return CommandNameZoomToRect;
                default:
                    // An enum member with no case here makes this throw during the matching loop,
                    // rather than simply failing to match.
                    throw new ArgumentException("Unknown PanZoomCommandAction value: " + commandType.ToString());
            }
        }

        /// <summary>
        /// Invokes any Try* method suitable for the command parsed from the script.
        /// </summary>
        /// <param name="statement">The <see cref="ScriptStatement"/> parsed by the parent parser.</param>
        /// <param name="result">The <see cref="PanZoomCommand"/> to populate if the statement is parseable.</param>
        /// <returns>True if the statement was parseable and the out variable holds a valid command.</returns>
        public bool TryCreate(ScriptStatement statement, out PanZoomCommand result)
        {
            // Stored before anything else, because the name matching and every argument helper
            // read the statement through this field.
            _statement = statement;
            result = null;
            // A method that names no pan/zoom action fails quietly: no warning is logged and
            // result stays null.
            if (!TryParseCommandType())
            {
                return false;
            }
            bool commandIsValid;
            // Each creator below fixes its own positional argument layout and sets result to null
            // whenever it returns false.
            switch (_commandType)
            {
                case PanZoomCommandAction.ScaleToFit:
                    commandIsValid = TryCreateScaleToFit(out result);
                    break;
                case PanZoomCommandAction.PanTo:
                    commandIsValid = TryCreatePanTo(out result);
                    break;
                case PanZoomCommandAction.PanToBreadcrumb:
                    commandIsValid = TryCreatePanToBreadcrumb(out result);
                    break;
                case PanZoomCommandAction.ZoomAboutPoint:
                    commandIsValid = TryCreateZoomAboutPoint(out result);
                    break;
                case PanZoomCommandAction.ZoomBy:
                    commandIsValid = TryCreateZoomBy(out result);
                    break;
                case PanZoomCommandAction.ZoomTo:
                    commandIsValid = TryCreateZoomTo(out result);
                    break;
                case PanZoomCommandAction.ZoomToPoint:
                    commandIsValid = TryCreateZoomToPoint(out result);
                    break;
                case PanZoomCommandAction.ZoomToBreadcrumb:
                    commandIsValid = TryCreateZoomToBreadcrumb(out result);
                    break;
                case PanZoomCommandAction.ZoomToRect:
                    commandIsValid = TryCreateZoomToRect(out result);
                    break;
                default:
                    // Reached only for an action that matched a name but has no creator here; it
                    // yields false without a warning.
                    commandIsValid = false;
                    break;
            }
            // Animation settings are applied only to a command that was fully created, because
            // result is null on every failure path.
            if (commandIsValid)
            {
                result.IsAnimated = _isAnimated;
                if (result.IsAnimated)
                {
                    // Named arguments are read only for animated commands, so a "duration" or
                    // "easing" given to a non-animated command is ignored.
                    ParseAnimationDuration(result);
                    ParseAnimationEasing(result);
                }
            }
            return commandIsValid;
        }

        /// <summary>
        /// If the parsed method is a PanZoom command method, sets the private _commandType field
        /// and returns true.
        /// </summary>
        private bool TryParseCommandType()
        {
            string method = _statement.Method;
            // Enumerates every action value in order, and the first name match wins; for example
            // "animatedzoomto" matches ZoomTo with _isAnimated set to true.
            foreach (PanZoomCommandAction commandType in Enum.GetValues(typeof(PanZoomCommandAction)))
            {
                bool isAnimated;
                if (IsCommandType(method, commandType, out isAnimated))
                {
                    _commandType = commandType;
                    _isAnimated = isAnimated;
                    // Both fields are written only on a match, so on failure they keep whatever
                    // the previous call left in them.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if the first argument matches the command name of the second argument, either exactly, or with a
        /// preceding "Animated" string.  Case insensitive.  The isAnimated out variable is set to true
        /// if the "Animated" prefix is matched.
        /// </summary>
        /// <param name="testCommandName">The command name to test for a match.</param>
        /// <param name="commandType">The command type whose name is matched.</param>
        /// <param name="isAnimated">Set to true if there was an "Animated" prefix in testCommandName.</param>
        /// <returns>True if testCommandName matches either the command name or the command name prefixed with "Animated".</returns>
        private static bool IsCommandType(string testCommandName, PanZoomCommandAction commandType, out bool isAnimated)
        {
            string commandName = CommandNameFromType(commandType);
            // Exact name first, ignoring case: "PANTO" matches PanTo and is not animated.
            if (String.Equals(commandName, testCommandName, StringComparison.InvariantCultureIgnoreCase))
            {
                isAnimated = false;
                return true;
            }
            else if (String.Equals("Animated" + commandName, testCommandName, StringComparison.InvariantCultureIgnoreCase))
            {
                isAnimated = true;
                return true;
            }
            isAnimated = false;
            return false;
        }

        private bool BareArgCountEquals(int value)
        {
            // Creators call this before BareArgAt so that every index they read exists.
            return _statement.BareArgs.Length == value;
        }

        private string BareArgAt(int index)
        {
            // No bounds check here; an index past the end of BareArgs throws, which is why the
            // count is checked first.
            return _statement.BareArgs[index];
        }

        private bool TryGetNamedArgValue(string name, out string value)
        {
            // Named arguments sit apart from the positional BareArgs and are used only for the
            // animation settings.
            return _statement.NamedArgs.TryGetValue(name, out value);
        }

        private bool TryCreateScaleToFit(out PanZoomCommand result)
        {
            // No argument check is made, so ScaleToFit succeeds whatever arguments follow it.
            result = new PanZoomCommand(PanZoomCommandAction.ScaleToFit);
            return true;
        }

        private bool TryCreatePanTo(out PanZoomCommand result)
        {
            // PanTo takes x, y and an optional floor, so the count is either 2 or 3.
            if (!BareArgCountEquals(2) && !BareArgCountEquals(3))
            {
                LogIncorrectArgumentCount();
                result = null;
                return false;
            }
            double x;
            double y;
            if (!TryParseCoordinates(0, out x, out y))
            {
                result = null;
                return false;
            }
            // -1 is the floor value when none is given; an explicit "-1" gives the same result.
            int floorIndex = -1;
            if (BareArgCountEquals(3) && !TryParseFloor(2, out floorIndex))
            {
                result = null;
                return false;
            }
            // Example: BareArgs ["10.5", "20", "2"] gives X 10.5, Y 20 and FloorIndex 2; with only
            // the first two, FloorIndex stays -1.
            result = new PanZoomCommand(PanZoomCommandAction.PanTo)
            {
                X = x,
                Y = y,
                FloorIndex = floorIndex,
            };
            return true;
        }

        private bool TryCreatePanToBreadcrumb(out PanZoomCommand result)
        {
            // PanToBreadcrumb takes exactly one argument, the breadcrumb index.
            if (!BareArgCountEquals(1))
            {
                LogIncorrectArgumentCount();
                result = null;
                return false;
            }
            int breadcrumbIndex;
            if (!TryParseBreadcrumbIndex(0, out breadcrumbIndex))
            {
                result = null;
                return false;
            }
            result = new PanZoomCommand(PanZoomCommandAction.PanToBreadcrumb)
            {
                BreadcrumbIndex = breadcrumbIndex
            };
            return true;
        }

        private bool TryCreateZoomAboutPoint(out PanZoomCommand result)
        {
            // ZoomAboutPoint takes scale, x, y and an optional floor, so the count is either 3 or
            // 4.
            if (!BareArgCountEquals(3) && !BareArgCountEquals(4))
            {
                LogIncorrectArgumentCount();
                result = null;
                return false;
            }
            double scale;
            if (!TryParseContentScale(0, out scale))
            {
                result = null;
                return false;
            }
            double x;
            double y;
            // The coordinates start at the second argument because the scale comes first.
            if (!TryParseCoordinates(1, out x, out y))
            {
                result = null;
                return false;
            }
            // The floor, when present, is the fourth argument; otherwise it stays -1.
            int floor = -1;
            if (BareArgCountEquals(4) && !TryParseFloor(3, out floor))
            {
                result = null;
                return false;
            }
            result = new PanZoomCommand(PanZoomCommandAction.ZoomAboutPoint)
                     {
                         ContentScaleOrFactor = scale,
                         X = x,
                         Y = y,
                         FloorIndex = floor,
                     };
            return true;
        }

        private bool TryCreateZoomBy(out PanZoomCommand result)
        {
            if (!BareArgCountEquals(1))
            {
                LogIncorrectArgumentCount();
                result = null;
                return false;
            }
            double factor;
            // The zoom factor is read with the content-scale parser, and the value ends up in the
            // same ContentScaleOrFactor property.
            if (!TryParseContentScale(0, out factor))
            {
                result = null;
                return false;
            }
            result = new PanZoomCommand(PanZoomCommandAction.ZoomBy)
            {
                ContentScaleOrFactor = factor,
            };
            return true;
        }

        private bool TryCreateZoomTo(out PanZoomCommand result)
        {
            if (!BareArgCountEquals(1))
            {
                LogIncorrectArgumentCount();
                result = null;
                return false;
            }
            double scale;
            // ZoomTo takes exactly one argument, the target content scale.
            if (!TryParseContentScale(0, out scale))
            {
                result = null;
                return false;
            }
            result = new PanZoomCommand(PanZoomCommandAction.ZoomTo)
                     {
                         ContentScaleOrFactor = scale,
                     };
            return true;
        }

        private bool TryCreateZoomToPoint(out PanZoomCommand result)
        {
            // ZoomToPoint uses the same argument layout as ZoomAboutPoint: scale, x, y and an
            // optional floor.
            if (!BareArgCountEquals(3) && !BareArgCountEquals(4))
            {
                LogIncorrectArgumentCount();
                result = null;
                return false;
            }
            double scale;
            if (!TryParseContentScale(0, out scale))
            {
                result = null;
                return false;
            }
            double x;
            double y;
            if (!TryParseCoordinates(1, out x, out y))
            {
                result = null;
                return false;
            }
            int floor = -1;
            if (BareArgCountEquals(4) && !TryParseFloor(3, out floor))
            {
                result = null;
                return false;
            }
            result = new PanZoomCommand(PanZoomCommandAction.ZoomToPoint)
                     {
                         ContentScaleOrFactor = scale,
                         X = x,
                         Y = y,
                         FloorIndex = floor,
                     };
            return true;
        }

        private bool TryCreateZoomToBreadcrumb(out PanZoomCommand result)
        {
            // ZoomToBreadcrumb takes exactly two arguments: the scale first, then the breadcrumb
            // index.
            if (!BareArgCountEquals(2))
            {
                LogIncorrectArgumentCount();
                result = null;
                return false;
            }
            double scale;
            if (!TryParseContentScale(0, out scale))
            {
                result = null;
                return false;
            }
            int breadcrumbIndex;
            if (!TryParseBreadcrumbIndex(1, out breadcrumbIndex))
            {
                result = null;
                return false;
            }
            result = new PanZoomCommand(PanZoomCommandAction.ZoomToBreadcrumb)
                     {
                         ContentScaleOrFactor = scale,
                         BreadcrumbIndex = breadcrumbIndex
                     };
            return true;
        }

        private bool TryCreateZoomToRect(out PanZoomCommand result)
        {
            // ZoomToRect takes two corner points and an optional floor: x, y, x2, y2 and then the
            // floor, so the count is 4 or 5.
            if (!BareArgCountEquals(4) && !BareArgCountEquals(5))
            {
                LogIncorrectArgumentCount();
                result = null;
                return false;
            }
            double x;
            double y;
            if (!TryParseCoordinates(0, out x, out y))
            {
                result = null;
                return false;
            }
            double x2;
            double y2;
            // The second corner starts at the third argument; for example ["0", "0", "100", "50"]
            // gives X2 100 and Y2 50.
            if (!TryParseCoordinates(2, out x2, out y2))
            {
                result = null;
                return false;
            }
            int floor = -1;
            if (BareArgCountEquals(5) && !TryParseFloor(4, out floor))
            {
                result = null;
                return false;
            }
            result = new PanZoomCommand(PanZoomCommandAction.ZoomToRect)
                     {
                         X = x,
                         Y = y,
                         X2 = x2,
                         Y2 = y2,
                         FloorIndex = floor,
                     };
            return true;
        }

        private bool TryParseCoordinates(int startIndex, out double x, out double y)
        {
            // Assigning both outputs up front lets the method return early when X fails without
            // ever touching y.
            x = y = 0;
            // Parse the X value
            string xText = BareArgAt(startIndex);
            // Script coordinates use a dot decimal point whatever the machine's culture.
            if (!Double.TryParse(xText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x))
            {
                Logger.WarnFormat(
                    "MapPlayer: did not understand X value \"{0}\" passed to {1}. Ignoring script.",
                    xText,
                    _statement.Method);
                return false;
            }
            // Parse the Y value
            string yText = BareArgAt(startIndex + 1);
            // The Y text is always the argument right after the X text; callers check the count so
            // that this index exists.
            if (!Double.TryParse(yText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y))
            {
                Logger.WarnFormat(
                    "MapPlayer: did not understand Y value \"{0}\" passed to {1}. Ignoring script.",
                    yText,
                    _statement.Method);
                return false;
            }
            return true;
        }

        private bool TryParseFloor(int argIndex, out int floor)
        {
            string floorText = BareArgAt(argIndex);
            // Parsed as a whole number, so "2.0" or "two" fail; negative values are accepted.
            if (!Int32.TryParse(floorText, out floor))
            {
                Logger.WarnFormat(
                    "MapPlayer: did not understand Floor value \"{0}\" passed to {1}. Ignoring script.",
                    floorText,
                    _statement.Method);
                return false;
            }
            return true;
        }

        private bool TryParseContentScale(int argIndex, out double contentScale)
        {
            string contentScaleText = BareArgAt(argIndex);
            // No range check is made here, so zero or a negative scale or factor is passed through
            // to the command.
            if (!Double.TryParse(contentScaleText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out contentScale))
            {
                Logger.WarnFormat(
                    "MapPlayer: did not understand Content Scale value \"{0}\" passed to {1}. Ignoring script.",
                    contentScaleText,
                    _statement.Method);
                return false;
            }
            return true;
        }

        private bool TryParseBreadcrumbIndex(int argIndex, out int breadcrumbIndex)
        {
            string breadcrumbIndexText = BareArgAt(argIndex);
            // Parsed as a whole number, and any value, including a negative one, is accepted.
            if (!Int32.TryParse(breadcrumbIndexText, out breadcrumbIndex))
            {
                Logger.WarnFormat(
                    "MapPlayer: did not understand BreadcrumbIndex value \"{0}\" passed to {1}. Ignoring script.",
                    breadcrumbIndexText,
                    _statement.Method);
                return false;
            }
            return true;
        }

        private void LogIncorrectArgumentCount()
        {
            // Shared warning for a wrong bare-argument count, naming the method as it was written
            // in the script.
            Logger.WarnFormat("MapPlayer: incorrect number of arguments passed to {0}. Ignoring script.", _statement.Method);
        }

        private void ParseAnimationDuration(PanZoomCommand command)
        {
            // Parse the arguments
            string durationText;
            // When no "duration" is given, the command keeps whatever AnimationDuration it was
            // created with.
            if (!TryGetNamedArgValue("duration", out durationText))
            {
                return;
            }
            TimeSpan duration;
            // Parsing of the text is left to PanZoomCommand so that its duration format is defined
            // in one place.
            if (PanZoomCommand.TryParseAnimationDuration(durationText, false, out duration))
            {
                command.AnimationDuration = duration;
            }
            else
            {
                // A bad duration only logs a warning; the command is still returned and TryCreate
                // still succeeds.
                Logger.WarnFormat(
                    "MapPlayer: did not understand duration value \"{0}\" passed to {1}. Ignoring script.",
                    durationText,
                    _statement.Method);
            }
        }

        private void ParseAnimationEasing(PanZoomCommand command)
        {
            string easingText;
            if (!TryGetNamedArgValue("easing", out easingText))
            {
                return;
            }
            AnimationEasingMode easingMode;
            // The text is lower-cased first, so "EaseIn", "easein" and "IN" all select EaseIn.
            switch (easingText.ToLowerInvariant())
            {
                case "none":
                case "false":
                    easingMode = AnimationEasingMode.None;
                    break;
                case "in":
                case "easein":
                    easingMode = AnimationEasingMode.EaseIn;
                    break;
                case "out":
                case "easeout":
                    easingMode = AnimationEasingMode.EaseOut;
                    break;
                // "true" is taken to mean the full ease-in-and-out curve, and "false" maps to no
                // easing.
                case "true":
                case "both":
                case "inout":
                case "easeinout":
                    easingMode = AnimationEasingMode.EaseInOut;
                    break;
                default:
                    Logger.WarnFormat(
                        "MapPlayer: did not understand easing value \"{0}\" passed to {1}. Ignoring parameter.",
                        easingText,
                        _statement.Method);
                    // An unknown value leaves EasingMode as it was and still lets the command
                    // through.
                    return;
            }
            command.EasingMode = easingMode;
        }
    }
}
