/*
 * Extension giving a date builtin's current time: the context clock's Now shifted by Offset.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
    public static class DateBuiltinUtil
    {
        public static DateTime Now(this DateBuiltin db, IPlayerContext context)
        {
            return context.TimeSource.Now + db.Offset;
        }
    }
}
