/*
 * Defines the base for performers that carry out a clicked behavior on a host player, and the
 * factory that builds the right subclass for each behavior. The factory first checks the
 * behavior's condition against live data. Script behaviors pass through unchanged; any other
 * behavior is cloned with its arguments evaluated and URL-escaped before a subclass is chosen.
 * Callers then invoke Perform, which sends remote player-command or script behaviors to
 * PerformRemote and everything else to PerformLocal. Subclasses report completion through
 * Finished, and any exception is logged and raised as Error.
 */
using System;
using System.IO;

using ContentManager.DataModel;
using ContentManager.Util;

using Signage.Playlists;
using Signage.Regions;
using Signage.Templates;

namespace Signage.Performers
{
    public abstract class InteractionPerformer : IDisposable
    {
        protected abstract void PerformLocal();

        /// <summary>
        /// Static event shared by all performers; handlers receive the command behavior with a null
        /// sender.
        /// </summary>
        public static event EventHandler<FieldEventArgs<PlayerCommandBehavior>> CommandPerformed;
        internal static void RaiseCommandPerformed(PlayerCommandBehavior pcb)
        {
            CommandPerformed?.Invoke(
                null,
                FieldEventArgs.Create(pcb));
        }

        /// <summary>
        /// Only PlayerCommandBehavior and ExecuteScriptBehavior can ask for remote execution; any
        /// other behavior type counts as local and gets null remote properties.
        /// </summary>
        private bool IsBehaviorRemote(out InteractiveBehaviorRemoteProperties remoteProps)
        {
            if (Behavior is PlayerCommandBehavior pcBehavior)
            {
                remoteProps = pcBehavior.RemoteProperties;
                return pcBehavior.IsRemote;
            }
            if (Behavior is ExecuteScriptBehavior esBehavior)
            {
                remoteProps = esBehavior.RemoteProperties;
                return esBehavior.IsRemote;
            }
            remoteProps = null;
            return false;
        }

        #region Instance stuff
        protected IPlayer HostPlayer { get; }
        public InteractiveClickBehavior Behavior { get; }
        private protected PlayReason Reason { get; }

        protected IDataLookupHelper DataHelper
        {
            get { return HostPlayer?.Context.DataHelper; }
        }
        /// <summary>
        /// DoPush and SourceEvent are passed unchanged to the template or region player whenever
        /// this performer plays content.
        /// </summary>
        public bool DoPush { get; set; }
        public Event SourceEvent { get; set; }

        /// <summary>
        /// Each argument is required, and a null one throws ArgumentNullException naming that
        /// argument.
        /// </summary>
        internal InteractionPerformer(IPlayer sourceHostPlayer, InteractiveClickBehavior behavior, PlayReason reason)
        {
            HostPlayer = sourceHostPlayer ?? throw new ArgumentNullException(nameof(sourceHostPlayer));
            Behavior = behavior ?? throw new ArgumentNullException(nameof(behavior));
            Reason = reason ?? throw new ArgumentNullException(nameof(reason));
        }

        /// <summary>
        /// Without a region id, or when the host is neither a region nor a template player, the
        /// whole address goes to the playlist player together with the play reason.
        /// </summary>
        protected void PlayContent(ContentAddress address)
        {
            // We can specify that the content should be played in a specific region. Currently this only works if the
            // current player is a region on the same template to which the content belongs
            if (!Forms.IsNullOrEmptyGuid(address.RegionId) &&
                HostTemplatePlayer != null)
            {
                var templatePlayer = HostTemplatePlayer;

                // When a template id is given, it must match the scheduled template's unique id or
                // its content unique id, or the call throws. A non-empty id that is not a valid
                // GUID makes the Guid constructor throw FormatException.
                if (!Forms.IsNullOrEmptyGuid(address.TemplateId))
                {
                    var templateId = new Guid(address.TemplateId);
                    if (templatePlayer.ScheduledTemplate.UniqueId != templateId &&
                        templatePlayer.ScheduledTemplate.ContentUniqueId != templateId)
                        throw new NotSupportedException("Region in a different template cannot be played: " + address);
                }

                // The behavior's arguments travel with the request, so the played content receives
                // them.
                templatePlayer.PlayScheduledContent(address, Behavior.Arguments, DoPush, SourceEvent);
            }
            else
                HostPlayer.PlaylistPlayer.PlaySpecificTemplate(address, Reason);
        }

        /// <summary>
        /// Builds a content object of the type registered for the file's extension and plays it in
        /// the given region. A file whose extension maps to no type is skipped without error.
        /// </summary>
        protected virtual void PlayFile(RegionPlayer regionPlayer, string path)
        {
            var type = ContentDescriptor.TypeFromFileExtension(Path.GetExtension(path));
            if (type != null)
            {
                // Activator needs the mapped type to have a public parameterless constructor, and
                // the cast needs it to derive from Content.
                var content = (Content)Activator.CreateInstance(type);
                content.FileName = path;
                content.DynamicUrl = new DynamicUrl(path);
                regionPlayer.PlayContent(content, Behavior.Arguments, DoPush, SourceEvent);
            }
        }

        /// <summary>
        /// Triggers execution of the interaction, remotely or locally depending on the behavior.
        /// </summary>
        public void Perform()
        {
            // Exceptions from either path are caught here, so a failing performer raises Error
            // instead of passing the exception to its caller.
            try
            {
                if (IsBehaviorRemote(out var props))
                {
                    // Delegate execution to any remote players (i.e. in case of multi-region players) eligible to execute
                    if (!PerformRemote())
                    {
                        // None took it
                        Logging.Logger.ErrorFormat("InteractionPerformer: Behavior {0} specified remote execution, but performer did not handle it.", Behavior);
                    }
                }
                else
                {
                    PerformLocal();
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Error("InteractionPerformer " + this + " failed on Perform.", e);
                OnError(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles remote execution in a subclass. Returns true if handled.
        /// </summary>
        protected virtual bool PerformRemote()
        {
            // Base default is not handled, which Perform logs as an error.
            return false;
        }

        /// <summary>
        /// A region player resolves to its owning template player and a template player to itself.
        /// Any other host yields null, which turns off region-targeted playback in PlayContent.
        /// </summary>
        protected TemplatePlayer HostTemplatePlayer
        {
            get
            {
                if (HostPlayer is RegionPlayer regionPlayer)
                    return regionPlayer.TemplatePlayer;
                if (HostPlayer is TemplatePlayer templatePlayer)
                    return templatePlayer;
                return null;
            }
        }

        /// <summary>
        /// The base stop only signals completion; subclasses override it to release their own
        /// resources.
        /// </summary>
        public virtual void Stop()
        {
            OnFinished(EventArgs.Empty);
        }

        public event EventHandler Finished;
        protected virtual void OnFinished(EventArgs e)
        {
            Finished?.Invoke(this, e);
        }

        public event EventHandler Error;
        protected virtual void OnError(EventArgs e)
        {
            Error?.Invoke(this, e);
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Sets the disposed flag once. Subclasses release their resources before calling this, and
        /// asynchronous callbacks check IsDisposed to drop late results.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            IsDisposed = true;
        }

        /// <summary>
        /// Runs Dispose(false) when Dispose was never called explicitly.
        /// </summary>
        ~InteractionPerformer()
        {
            Dispose(false);
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            // Dispose has already run, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Holds the keyboard handler that keyboard-event performers need, because behaviors do not
    /// carry one.
    /// </summary>
    public class InteractionPerformerFactory
    {
        private readonly IKeyboardHandler _keyboardHandler;

        public InteractionPerformerFactory(IKeyboardHandler keyboardHandler)
        {
            _keyboardHandler = keyboardHandler;
        }

        /// <summary>
        /// Returns null when the behavior's condition evaluates false against the live data, so
        /// callers must expect no performer. An unmatched behavior type throws.
        /// </summary>
        internal InteractionPerformer CreatePerformer(IPlayer hostPlayer, InteractiveClickBehavior behavior, ZalvaTro.Download.LiveData.LiveDataContainer container, PlayReason reason)
        {
            if (behavior == null)
                throw new ArgumentException("Null behavior passed to InteractionPerformerFactory.");

            if (behavior.Condition != null)
            {
                if (!Settings.DownloadService.LiveDataEvaluator.BooleanResult(behavior.Condition, container))
                    return null;
            }

            // Script behaviors skip argument processing and keep the original instance; the
            // container goes to the performer so markup can be resolved later.
            if (behavior is ExecuteScriptBehavior esBehavior)
                return new ExecuteScriptPerformer(hostPlayer, esBehavior, reason, container);

            // Every later performer gets a clone, so the evaluated and escaped arguments never
            // overwrite the original behavior.
            behavior = ProcessedBehavior(behavior, container);

            if (behavior is PlayContentClickBehavior pcBehavior)
                return new PlayContentPerformer(hostPlayer, pcBehavior, reason);
            if (behavior is PopupListClickBehavior plBehavior)
                return new PopupListPerformer(hostPlayer, plBehavior, reason);
            if (behavior is PopupDirectoryListClickBehavior pdBehavior)
                return new PopupDirectoryListPerformer(hostPlayer, pdBehavior, reason);
            if (behavior is RestartClickBehavior rBehavior)
                return new RestartPerformer(hostPlayer, rBehavior, reason);
            if (behavior is KeyboardEventBehavior keBehavior)
                return new KeyboardEventPerformer(hostPlayer, keBehavior, _keyboardHandler, reason);
            if (behavior is PlayerCommandBehavior pcbBehavior)
                return new PlayerCommandPerformer(hostPlayer, pcbBehavior, reason);
            throw new ArgumentException("Unknown behavior type passed to InteractionPerformerFactory: " + behavior.GetType());
        }

        /// <summary>
        /// Clones the behavior and replaces its arguments with a new QueryContainer. Each value is
        /// evaluated as markup against the live data, and both name and value are percent-encoded
        /// with Uri.EscapeDataString. Example: name "my key" with a value that evaluates to
        /// "a&amp;b" becomes "my%20key" mapped to "a%26b". A behavior without arguments comes back
        /// as an unchanged clone.
        /// </summary>
        private static InteractiveClickBehavior ProcessedBehavior(InteractiveClickBehavior behavior, ZalvaTro.Download.LiveData.LiveDataContainer container)
        {
            var result = (InteractiveClickBehavior)behavior.Clone();
            if (result.Arguments != null)
            {
                var evaluator = new ZalvaTro.Download.Markup.Evaluator();
                var args = new QueryContainer();
                foreach (var nameInTemplate in result.Arguments.Pairs.Keys)
                {
                    string currentValue = result.Arguments.Pairs[nameInTemplate];
                    currentValue = evaluator.Value(currentValue, container);

                    var nameForHtml = Uri.EscapeDataString(nameInTemplate);
                    var valueForHtml = Uri.EscapeDataString(currentValue);
                    args.Pairs[nameForHtml] = valueForHtml;
                }
                result.Arguments = args;
            }
            return result;
        }
    }
}
