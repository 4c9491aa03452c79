/*
 * Extension method that returns the zero-based position of the first floor URL whose resolved
 * form, for the given player context, equals the given URL, or -1 when none matches.
 */
using System;

using ContentManager.DataModel;

using static Logging;

namespace ZalvaTro.Download.Wayfinding
{
    public static class MapContentUtil
    {
        public static int IndexOfFloorUrl(this MapContent mc, DynamicUrl url, Context.IPlayerContext context)
        {
            var index = -1;
            var i = 0;
            foreach (var curl in mc.FloorUrls)
            {
                if (DynamicUrlUtil.GetResolved(curl, context).Equals(url))
                {
                    index = i;
                    break;
                }
                i++;
            }
            return index;
        }
    }
}
