/*
 * Extension methods on IScreenFlushProperties. They test whether screen-flush settings are
 * complete or present at all, and resolve the settings that apply by walking up the Parent chain.
 */
using System;

namespace ContentManager.DataModel;

public static class ScreenFlushProperties
{
    public static bool IsScreenFlushValid( this IScreenFlushProperties properties )
    {
        // Complete only when duration and interval are positive and a recurrence exists; the image
        // is not required.
        return properties.ScreenFlushDuration > TimeSpan.Zero
               && properties.ScreenFlushInterval > TimeSpan.Zero
               && properties.ScreenFlushRecurrence != null;
    }
    
    public static bool HasScreenFlush( this IScreenFlushProperties properties )
    {
        // Any single positive time, recurrence or non-empty image counts as having settings.
        return properties.ScreenFlushDuration > TimeSpan.Zero
               || properties.ScreenFlushInterval > TimeSpan.Zero
               || properties.ScreenFlushRecurrence != null
               || !DynamicUrl.IsNullOrEmpty( properties.ScreenFlushImageUrl );
    }

    public static IScreenFlushProperties? ParentScreenFlush( this IScreenFlushProperties properties )
    {
        // Only a parent that itself implements IScreenFlushProperties continues the walk; anything
        // else ends it.
        if( properties.Parent is IScreenFlushProperties asScreenFlush )
        {
            var screenFlush = EffectiveScreenFlush( asScreenFlush );
            if( !screenFlush.HasScreenFlush() )
            {
                return null;
            }

            return screenFlush;
        }

        return null;
    }

    public static IScreenFlushProperties EffectiveScreenFlush( this IScreenFlushProperties properties )
    {
        // EffectiveScreenFlush and ParentScreenFlush call each other, so the walk stops at the
        // first ancestor with settings. If none has any, the original properties object is
        // returned.
        if( !properties.HasScreenFlush() )
        {
            return properties.ParentScreenFlush() ?? properties;
        }

        return properties;
    }
}
