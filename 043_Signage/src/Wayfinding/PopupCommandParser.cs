/*
 * Turns a ShowPopup or HidePopup script statement into a PopupCommand. The first argument is
 * always the region name. For ShowPopup, the arguments after it become name/value pairs stored in
 * _args, which the Configure helpers then read to set a location or breadcrumb index (one of the
 * two is required), an offset and an alignment. A missing location and breadcrumb index makes the
 * whole statement fail, while a bad offset or alignment only falls back to a default or logs a
 * warning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZalvaTro.Base;
using static Logging;
using Signage.Scripts;

namespace Signage.Wayfinding
{
    /// <summary>
    /// This internal class creates <see cref="PopupCommand"/> objects from <see cref="ScriptStatement"/>
    /// objects, using its <see cref="TryCreate"/> method.
    /// </summary>
    internal class PopupCommandParser
    {
        /// <summary>
        /// Overwritten by each TryCreate call and read by every helper during that call.
        /// </summary>
        private ScriptStatement _statement;
        /// <summary>
        /// Filled only in the ShowPopup path, right before the helpers that read it; the HidePopup
        /// path never touches it.
        /// </summary>
        private Dictionary<string, string> _args;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PopupCommandParser()
        {
        }

        /// <summary>
        /// Tries to create a <see cref="PopupCommand"/> object from a given ScriptStatement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <param name="result">The resulting command object, if statement is parseable.</param>
        /// <returns>True if the statement is parseable and the out variable is populated.</returns>
        public bool TryCreate(ScriptStatement statement, out PopupCommand result)
        {
            _statement = statement;
            result = null;
            // Method names other than these two fail quietly with no warning.
            if (_statement.MethodEquals(@"ShowPopup"))
            {
                return TryCreateShow(out result);
            }
            if (_statement.MethodEquals(@"HidePopup"))
            {
                return TryCreateHide(out result);
            }
            return false;
        }

        private bool TryCreateHide(out PopupCommand result)
        {
            result = null;
            // HidePopup takes only the region name, so exactly one argument is required.
            if (!_statement.ArgCountEquals(1))
            {
                LogIncorrectArgumentCount();
                return false;
            }
            string regionName;
            if (!TryParseRegionName(0, out regionName))
            {
                return false;
            }
            result = new PopupCommand(PopupAction.Hide, regionName);
            return result != null;
        }

        private bool TryCreateShow(out PopupCommand result)
        {
            result = null;
            // ShowPopup needs at least the region name; any further arguments are optional
            // name/value pairs.
            if (_statement.ArgCountEquals(0))
            {
                LogIncorrectArgumentCount();
                return false;
            }
            string regionName;
            if (!TryParseRegionName(0, out regionName))
            {
                return false;
            }
            // Built from the arguments after the region name, and built before the Configure
            // calls, which all look up values in it.
            _args = _statement.ArgsToNameValuePairs(1);
            result = new PopupCommand(PopupAction.Show, regionName);
            // Without a location or breadcrumb index the half-built command is thrown away, so
            // result is null whenever this returns false.
            if (!ConfigureLocationOrBreadcrumbIndex(result))
            {
                result = null;
                return false;
            }
            // Offset and alignment never make the statement fail: a missing or bad value leaves a
            // default in place.
            ConfigureOffset(result);
            ConfigureAlignment(result);
            return true;
        }

        private bool TryParseRegionName(int index, out string regionName)
        {
            regionName = _statement.Args[0];
            // A name made only of spaces is rejected here even though the PopupCommand constructor
            // would accept it.
            if (String.IsNullOrWhiteSpace(regionName))
            {
                Logger.WarnFormat(
                    @"PopupCommandParser: Invalid region name ""{0}"" passed to {1}. Ignoring script.",
                    regionName,
                    _statement.Method);
                return false;
            }
            return true;
        }

        private bool ConfigureLocationOrBreadcrumbIndex(PopupCommand command)
        {
            double x;
            double y;
            // A location wins when X and Y both parse, and BreadcrumbIndex is then ignored; if
            // only X is given, the breadcrumb index is tried next.
            if (TryParseCoordinates(@"X", @"Y", out x, out y))
            {
                command.Location = new PointD(x, y);
                return true;
            }
            int breadcrumbIndex;
            // Reached only when the coordinates were missing or bad, so BreadcrumbIndex is the
            // fallback anchor.
            if (TryParseBreadcrumbIndex(out breadcrumbIndex))
            {
                command.BreadcrumbIndex = breadcrumbIndex;
                return true;
            }
            Logger.WarnFormat(
                "PopupCommandParser: Arguments did not specify a location or a breadcrumb index passed to {0}. Ignoring.",
                _statement.Method);
            return false;
        }

        private bool TryParseCoordinates(string XName, string YName, out double x, out double y)
        {
            x = y = 0;
            // Short-circuits, so Y is not looked up when X is missing or bad, and a bad X is the
            // only warning logged.
            return TryParseDouble(XName, out x) && TryParseDouble(YName, out y);
        }

        private bool TryParseDouble(string name, out double value)
        {
            string valueText;
            // A missing name returns false without a warning, so optional values such as OffsetX
            // stay silent when left out.
            if (!_args.TryGetValue(name, out valueText))
            {
                value = 0;
                return false;
            }
            // Parse the value
            if (!Double.TryParse(valueText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                Logger.WarnFormat(
                    @"PopupCommandParser: did not understand {0} value ""{1}"" passed to {2}.",
                    name,
                    valueText,
                    _statement.Method);
                return false;
            }
            return true;
        }

        private bool TryParseBreadcrumbIndex(out int breadcrumbIndex)
        {
            breadcrumbIndex = 0;
            string breadcrumbText;
            if (!_args.TryGetValue(@"BreadcrumbIndex", out breadcrumbText))
            {
                return false;
            }
            // Parse the value
            if (!Int32.TryParse(breadcrumbText, out breadcrumbIndex))
            {
                Logger.WarnFormat(
                    @"PopupCommandParser: did not understand BreadcrumbIndex value ""{0}"" passed to {1}. Ignoring script.",
                    breadcrumbText,
                    _statement.Method);
                return false;
            }
            return true;
        }

        private void ConfigureAlignment(PopupCommand command)
        {
            string alignmentText;
            // With no Alignment argument the command keeps its default Alignment.
            if (!_args.TryGetValue(@"Alignment", out alignmentText))
            {
                return;
            }
            // Parse the value
            PopupAlignment alignment;
            if (PopupCommand.TryParseAlignment(alignmentText, out alignment))
            {
                command.Alignment = alignment;
            }
            else
            {
                Logger.WarnFormat(
                    @"PopupCommandParser: did not understand Alignment value ""{0}"" passed to {1}. Ignoring.",
                    alignmentText,
                    _statement.Method);
            }
        }

        private void ConfigureOffset(PopupCommand command)
        {
            double xVal;
            // A missing or bad OffsetX becomes 0 and does not affect OffsetY; for example, only
            // OffsetY=8 gives an offset of (0, 8).
            if (!TryParseDouble(@"OffsetX", out xVal))
            {
                xVal = 0;
            }
            double yVal;
            if (!TryParseDouble(@"OffsetY", out yVal))
            {
                yVal = 0;
            }
            command.Offset = new PointD(xVal, yVal);
        }

        private void LogIncorrectArgumentCount()
        {
            Logger.WarnFormat("PopupCommandParser: incorrect number of arguments passed to {0}. Ignoring script.", _statement.Method);
        }
    }
}
