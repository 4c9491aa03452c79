/*
 * Turns route script statements into RouteCommand objects. TryCreate compares the method name
 * against each route verb in turn and hands off to a creator that checks the argument count.
 * ShowRoute reads its first argument as a query and uses a MapMarkerQueryProcessor, built from the
 * content and context given to the constructor, to resolve it into destination markers. An
 * optional second argument sets the starting breadcrumb. SeekBreadcrumb needs one integer index,
 * and the other verbs take no arguments. Any problem logs a warning and returns false with a null
 * result.
 */
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Wayfinding;
using static Logging;
using Signage.Scripts;
using System;


namespace Signage.Wayfinding
{
    internal class RouteCommandParser
    {
        /// <summary>
        /// Kept only to build the marker query processor for ShowRoute.
        /// </summary>
        private readonly MapContent _content;
        private readonly IPlayerContext _context;
        /// <summary>
        /// Overwritten by each TryCreate call and read by every helper during that call.
        /// </summary>
        private ScriptStatement _statement;

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteCommandParser"/> class.
        /// </summary>
        /// <param name="content">Content</param>
        /// <param name="context">Context</param>
        public RouteCommandParser(MapContent content, IPlayerContext context)
        {
            _content = content;
            _context = context;
        }

        /// <summary>
        /// Tries to parse the specified statement.
        /// </summary>
        /// <param name="statement">The statement to parse.</param>
        /// <param name="result">The result.</param>
        public bool TryCreate(ScriptStatement statement, out RouteCommand result)
        {
            // Stored first because every creator and the logging helper read the statement through
            // this field.
            _statement = statement;

            result = null;

            // ShowRoute {<content.xml id>}(,<BreadcrumbIndex>)
            if (_statement.MethodEquals("ShowRoute"))
            {
                return TryCreateShow(out result);
            }

            // ClearRoute
            if (_statement.MethodEquals("ClearRoute"))
            {
                return TryCreateClear(out result);
            }

            // SeekBreadcrumb <s>
            if (_statement.MethodEquals("SeekBreadcrumb"))
            {
                return TryCreateSeekBreadcrumb(out result);
            }

            // NextBreadcrumb
            if (_statement.MethodEquals("NextBreadcrumb"))
            {
                return TryCreateNextBreadcrumb(out result);
            }

            // PrevBreadcrumb
            if (_statement.MethodEquals("PrevBreadcrumb"))
            {
                return TryCreatePrevBreadcrumb(out result);
            }

            // PauseRoute
            if (_statement.MethodEquals("PauseRoute"))
            {
                return TryCreatePause(out result);
            }

            // ResumeRoute
            if (_statement.MethodEquals("ResumeRoute"))
            {
                return TryCreateResume(out result);
            }

            // An unknown method fails quietly with no warning, and result stays null.
            return false;
        }

        #region Clear

        private bool TryCreateClear(out RouteCommand result)
        {
            result = null;

            // ClearRoute (No arguments)
            if (!_statement.ArgCountEquals(0))
            {
                LogIncorrectArgumentCount();
                return false;
            }

            result = new RouteCommand(RouteCommandAction.Clear);
            return result != null;
        }

        #endregion

        #region Show

        private bool TryCreateShow(out RouteCommand result)
        {
            // No args to ShowRoute, Clear
            if (_statement.ArgCountEquals(0))
            {
                result = new RouteCommand(RouteCommandAction.Clear);
                return true;
            }

            // Try to get a list of waypoints to follow from the first argument
            QueryContainer queryCriteria = QueryContainer.FromString(_statement.Args[0]);
            // If the query resolves to no markers the statement fails, and the warning includes
            // the query text (empty when the query is null).
            if (!TryGetMarkersFromArguments(queryCriteria, out var markerData))
            {
                Logger.Warn($"RouteCommandParser.TryCreateShow: Map route query {queryCriteria?.ToString()} returned no assets.");
                result = null;
                return false;
            }

            result = new RouteCommand(RouteCommandAction.Show)
                     {
                         Destinations = markerData,
                     };

            // Optionally configure a Breadcrumb Index
            int initialBreadcrumb;
            // The breadcrumb argument is optional; if it does not parse, a warning is logged but
            // the Show command is still returned, just without BreadcrumbIndex. Arguments after
            // the second are ignored.
            if ((_statement.Args.Length > 1) && TryParseBreadcrumbIndex(1, out initialBreadcrumb))
            {
                result.BreadcrumbIndex = initialBreadcrumb;
            }

            return result != null;
        }

        private bool TryGetMarkersFromArguments(QueryContainer arguments, out System.Collections.Generic.IEnumerable<GeneratedMapMarkerData> result)
        {
            // A new processor is built on each ShowRoute call, using the stored content and
            // context together with the download service from Settings.
            var queryProcessor = new MapMarkerQueryProcessor(
                _content,
                _context,
                Settings.DownloadService);
            return queryProcessor.TryGetMarkersFromArguments(arguments, out result);
        }
        #endregion

        private bool TryCreateSeekBreadcrumb(out RouteCommand result)
        {
            result = null;
            // SeekBreadcrumb <s>
            if (!_statement.ArgCountEquals(1))
            {
                LogIncorrectArgumentCount();
                return result != null;
            }
            // Parse the breadcrumb index arg
            int breadcrumbIndex;
            // The command is created only when the index parses; otherwise result stays null and
            // the return below is false.
            if (TryParseBreadcrumbIndex(0, out breadcrumbIndex))
            {
                result = new RouteCommand(RouteCommandAction.SeekBreadcrumbIndex)
                         {
                             BreadcrumbIndex = breadcrumbIndex,
                         };
            }
            return result != null;
        }

        private bool TryParseBreadcrumbIndex(int argIndex, out int breadcrumbIndex)
        {
            breadcrumbIndex = 0;
            string breadcrumbIndexText = _statement.Args[argIndex];
            // Any whole number is accepted, including negatives; range checks against the route
            // are not made here.
            if (!Int32.TryParse(breadcrumbIndexText, out breadcrumbIndex))
            {
                Logger.WarnFormat("RouteCommandParser: did not understand BreadcrumbIndex value \"{0}\" passed to {1}. Ignoring script.", breadcrumbIndexText, _statement.Method);
                return false;
            }
            return true;
        }

        private bool TryCreateNextBreadcrumb(out RouteCommand result)
        {
            result = null;
            // NextBreadcrumb
            if (!_statement.ArgCountEquals(0))
            {
                LogIncorrectArgumentCount();
                return result != null;
            }
            result = new RouteCommand(RouteCommandAction.SeekNextBreadcrumb);
            return result != null;
        }

        private bool TryCreatePrevBreadcrumb(out RouteCommand result)
        {
            result = null;
            // PrevBreadcrumb
            if (!_statement.ArgCountEquals(0))
            {
                LogIncorrectArgumentCount();
                return result != null;
            }
            result = new RouteCommand(RouteCommandAction.SeekPreviousBreadcrumb);
            return result != null;
        }

        private bool TryCreatePause(out RouteCommand result)
        {
            result = null;
            // PauseRoute (no arguments)
            if (!_statement.ArgCountEquals(0))
            {
                LogIncorrectArgumentCount();
                return false;
            }
            result = new RouteCommand(RouteCommandAction.Pause);
            return result != null;
        }

        private bool TryCreateResume(out RouteCommand result)
        {
            result = null;
            // ResumeRoute (no arguments)
            if (!_statement.ArgCountEquals(0))
            {
                LogIncorrectArgumentCount();
                return false;
            }
            result = new RouteCommand(RouteCommandAction.Resume);
            return result != null;
        }

        private void LogIncorrectArgumentCount()
        {
            Logger.WarnFormat("RouteCommandParser: incorrect number of arguments passed to {0}. Ignoring script.", _statement.Method);
        }
    }
}
