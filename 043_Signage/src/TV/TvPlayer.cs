/*
 * Holds the TV channel and subchannel a player should tune to, working them out from the content's
 * defaults and from query arguments. The values are computed when play is requested, from the
 * player's own arguments, and again whenever a message arrives carrying a Channel argument. Each
 * computation stores both numbers under a lock, then raises ChannelChanged and a property change
 * for ChannelText. The same lock guards the disposed flag, so Dispose passes on to the base
 * cleanup once.
 */
#nullable enable
namespace Signage.TV
{
    using ZalvaTro.Download;
    using ContentManager.DataModel;
    using ContentManager.Util;
    using Signage.Contents;
    using System;
    using System.Text.RegularExpressions;
    public class TvPlayer : TypedContentPlayer<TvContent>
    {
        /// <summary>
        /// Query argument key whose value may be a whole number such as "12" or a dotted one such
        /// as "12.4", which is read as channel 12, subchannel 4.
        /// </summary>
        public static readonly string ArgumentKeyChannel = "Channel";

        /// <summary>
        /// Query argument key for an explicit subchannel. It is read only when the Channel argument
        /// is present and parses, and then it overrides a subchannel taken from the dotted form.
        /// </summary>
        public static readonly string ArgumentKeySubChannel = "SubChannel";

        private int _channel;

        public const string ChannelTextPropertyName = "ChannelText";

        private bool _isDisposed;

        private readonly object _lock = new object();

        /// <summary>
        /// -1 means no subchannel; a zero or negative value is stored as -1.
        /// </summary>
        private int _subChannel = -1;

        public int Channel
        {
            get
            {
                lock (_lock)
                {
                    return _channel;
                }
            }
        }

        public int SubChannel
        {
            get
            {
                lock (_lock)
                {
                    return _subChannel;
                }
            }
        }

        public TvPlayer(TvContent content, InitialState state) :
            base(content, state)
        {
        }

        /// <summary>
        /// Starts from the content's channel and subchannel and overrides them from the arguments.
        /// A null argument set, a missing Channel key or a Channel value that does not parse keeps
        /// the content values.
        /// </summary>
        private void CalculateChannelFromContent(QueryContainer arguments)
        {
            int channel = TypedContent.Channel;
            int subChannel = TypedContent.SubChannel;

            if (arguments is not null)
            {
                if (arguments.Pairs.ContainsKey(ArgumentKeyChannel))
                {
                    string rawInput = Uri.UnescapeDataString(arguments.Pairs[ArgumentKeyChannel]);
                    if (I18n.TryParseFloat(rawInput, out var result))
                    {
                        channel = (int) Math.Floor(result);
                        if (channel != result)
                        {
                            // Worked example: "12.4" parses to 12.4 and floors to 12. Since 12
                            // differs from 12.4, the pattern skips the leading digits and the
                            // first non-digit and captures "4" as the subchannel. "12.05" captures
                            // "05", which parses as 5.
                            var rx = new Regex(@"\d*\D(\d*)");
                            Match m = rx.Match(rawInput);
                            if (m.Success)
                            {
                                // A value such as "5.5e1" parses as a float, but the captured
                                // group may be empty here, and then the default is kept.
                                if (int.TryParse(m.Groups[1].Value, out var fraction))
                                {
                                    subChannel = fraction;
                                }
                            }
                        }
                        if (arguments.Pairs.ContainsKey(ArgumentKeySubChannel))
                        {
                            subChannel = I18n.TryParseInt(Uri.UnescapeDataString(arguments.Pairs[ArgumentKeySubChannel]), out var explicitSubChannel) ? explicitSubChannel : subChannel;
                        }
                    }
                }
            }

            // The fields are written inside the lock that the Channel and SubChannel getters take.
            // The notifications below run after the lock is released, so handlers read the new
            // values through those getters.
            lock (_lock)
            {
                _channel = channel;
                // Zero or negative means no subchannel, so a plain channel clears an earlier one.
                _subChannel = subChannel > 0 ? subChannel : -1;
            }

            OnChannelChanged(EventArgs.Empty);

            InvokePropertyChanged(ChannelTextPropertyName);
        }

        public event EventHandler? ChannelChanged;

        protected virtual void OnChannelChanged(EventArgs e)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot lead to invoking null.
            var h = ChannelChanged;
            h?.Invoke(this, e);
        }

        protected override PlayRequestResult HandlePlayRequested()
        {
            // Arguments may be null here, and the calculation then falls back to the content's
            // values. Returning Start begins playback at once, with no assets to wait for.
            CalculateChannelFromContent(Arguments);

            return PlayRequestResult.Start;
        }

        public override void SendMessage(QueryContainer arguments)
        {
            base.SendMessage(arguments);

            // Messages without a Channel argument leave the current channel untouched instead of
            // resetting it to the content's defaults.
            if (arguments?.Pairs.ContainsKey(ArgumentKeyChannel) == true)
            {
                CalculateChannelFromContent(arguments);
            }
        }

        public static event EventHandler<FieldEventArgs<TvPlayerType>>? PlayerTypeNeeded;

        /// <summary>
        /// Public and static so code without a player instance can raise it; handlers receive a
        /// null sender.
        /// </summary>
        public static void OnPlayerTypeNeeded(FieldEventArgs<TvPlayerType> e)
        {
            var h = PlayerTypeNeeded;
            h?.Invoke(null, e);
        }

        public string? ChannelText {
            get
            {
                return null;
            }
        }

        ~TvPlayer()
        {
            // Runs on the finalizer thread with disposing false. After an explicit Dispose the
            // flag check makes this call return without doing anything.
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            // The test and the set happen under one lock, so repeated or concurrent calls reach
            // base.Dispose only once.
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }
                _isDisposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
