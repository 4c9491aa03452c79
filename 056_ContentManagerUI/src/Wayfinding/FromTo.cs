/*
 * Pairs two values of the same type T as a mutable From/To struct, filled either through the
 * constructor or by setting each property on its own.
 */
using System.Linq;

using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using static ContentManager.DataModel.FloorData;

using ZalvaTro.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    internal struct FromTo<T>
    {
        public T From { get; set; }
        public T To { get; set; }

        public FromTo(T from, T to)
        {
            this.From = from;
            this.To = to;
        }
    }
}
