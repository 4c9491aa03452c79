/*
 * Reads an image sequence's loop count and frame rate from three sources: a DynamicUrl's query,
 * whose values are resolved against the player context; an argument container's raw pairs; and
 * context variables. Each getter returns null when its key is absent. Text is parsed by shared
 * helpers that log a warning and return null on bad input, so callers can chain sources with the
 * ?? operator.
 */
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using System;
namespace Signage.Image
{
    /// <summary>
    /// Can get loop count and/or frame rate from a URL using the `loop` and `fps` keys.
    /// </summary>
    public class ImageSequenceDecoder
    {
        private readonly IPlayerContext _context;
        private const string LoopKey = "loop";
        private const string FpsKey = "fps";
        public ImageSequenceDecoder(IPlayerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            _context = context;
        }
        /// <summary>
        /// Throws on a null url but returns null for a url with no query or no loop key.
        /// </summary>
        public int? LoopCountFromUrl(DynamicUrl url)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }
            if (url.Query == null)
            {
                return null;
            }
            int? retval = null;
            // Query values go through DynamicUrlValueUtil with the context before parsing, unlike
            // argument pairs and context variables, which are parsed as given.
            if (url.Query.TryGetValue(LoopKey, out var loopArg))
            {
                retval = LoopCountFromText(DynamicUrlValueUtil.Value(loopArg, _context));
            }
            return retval;
        }
        public int? LoopCountFromArguments(QueryContainer arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }
            int? retval = null;
            if (arguments.Pairs != null && arguments.Pairs.TryGetValue(LoopKey, out var loopArg))
            {
                retval = LoopCountFromText(loopArg);
            }
            return retval;
        }
        public int? LoopCountFromContext
        {
            get
            {
                // A missing variable returns null with no log; only a value that is present but
                // cannot be parsed logs a warning.
                if (!_context.TryGetVariableValue(LoopKey, out var loopArg))
                {
                    return null;
                }
                return LoopCountFromText(loopArg);
            }
        }
        int? LoopCountFromText(string loopText)
        {
            int? retval;
            // Any integer is accepted, including zero and negatives: "3" gives 3 and "-1" gives
            // -1, while "three" or null logs a warning and gives null.
            if (int.TryParse(loopText, out var loopCount))
            {
                retval = loopCount;
            }
            else
            {
                Logging.Logger.Warn($"Image sequence: Did not understand loop argument \"{loopText}\". Ignoring.");
                retval = null;
            }
            return retval;
        }
        public ImageSequenceFrameRate? FrameRateFromUrl(DynamicUrl url)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }
            if (url.Query == null)
            {
                return null;
            }
            ImageSequenceFrameRate? retval = null;
            if (url.Query.TryGetValue(FpsKey, out var fpsArgument))
            {
                retval = FrameRateFromText(DynamicUrlValueUtil.Value(fpsArgument, _context));
            }
            return retval;
        }
        public ImageSequenceFrameRate? FrameRateFromArguments(QueryContainer arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }
            ImageSequenceFrameRate? retval = null;
            if (arguments.Pairs != null && arguments.Pairs.TryGetValue(FpsKey, out var fpsArg))
            {
                retval = FrameRateFromText(fpsArg);
            }
            return retval;
        }
        public ImageSequenceFrameRate? FrameRateFromContext
        {
            get
            {
                ImageSequenceFrameRate? retval = null;
                if (_context.TryGetVariableValue(FpsKey, out var fpsArg))
                {
                    retval = FrameRateFromText(fpsArg);
                }
                return retval;
            }
        }
        ImageSequenceFrameRate? FrameRateFromText(string fpsText)
        {
            ImageSequenceFrameRate? retval = null;
            // Two failures log differently: text that is not an integer, e.g. "abc", and an
            // integer that matches no enum member.
            if (int.TryParse(fpsText, out var fpsValue))
            {
                retval = FrameRateFromInt(fpsValue);
                if (retval == null)
                {
                    Logging.Logger.Warn($"Image sequence: fps value {fpsValue} not supported.");
                }
            }
            else
            {
                Logging.Logger.Warn($"Image sequence: Didn't understand fps argument \"{fpsText}\". Ignoring.");
            }
            return retval;
        }
        /// <summary>
        /// Scans the enum's members for one whose underlying integer equals fps. An fps matching no
        /// member gives null, and if two members share a value, the first one returned wins.
        /// </summary>
        public static ImageSequenceFrameRate? FrameRateFromInt(int fps)
        {
            ImageSequenceFrameRate? retval = null;
            foreach (ImageSequenceFrameRate rate in Enum.GetValues(typeof(ImageSequenceFrameRate)))
            {
                if ((int)rate == fps)
                {
                    retval = rate;
                    break;
                }
            }
            return retval;
        }
    }
}
