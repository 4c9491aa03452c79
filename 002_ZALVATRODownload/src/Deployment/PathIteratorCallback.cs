/*
 * A callback for each path. specifiedPath is passed by ref, so the callback can replace it.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.Deployment
{
    public delegate void PathIteratorCallback(DynamicUrl location, IPlayerContext context, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories);
}
