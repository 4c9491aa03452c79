/*
 * Holds editable copies of another IScreenFlushProperties' four screen-flush values, while Name
 * and Parent keep reading through to the wrapped Item. Only the second constructor sets Item,
 * which Name and Parent depend on.
 */
using System;

namespace ContentManager.DataModel;

public class ScreenFlush : IScreenFlushProperties
{
    public ScreenFlush()
    {
    }
    
    public ScreenFlush( IScreenFlushProperties item )
    {
        // Throws ArgumentNullException for a null item before copying anything.
        Item = item ?? throw new ArgumentNullException( nameof( item ) );
        ScreenFlushDuration = item.ScreenFlushDuration;
        ScreenFlushInterval = item.ScreenFlushInterval;
        ScreenFlushRecurrence = item.ScreenFlushRecurrence;
        ScreenFlushImageUrl = item.ScreenFlushImageUrl;
    }

    public IScreenFlushProperties Item { get; }
    
    public string Name => Item.Name;

    public ILevel? Parent => Item.Parent;

    [ExternalProperty("property_screenFlushDuration", 100 )]
    public TimeSpan ScreenFlushDuration { get; set; }

    [ExternalProperty("property_screenFlushInterval", 110 )]
    public TimeSpan ScreenFlushInterval { get; set; }

    [ExternalProperty("property_screenFlushRecurrence", 120 )]
    public Recurrence? ScreenFlushRecurrence { get; set; }

    [ExternalProperty("property_screenFlushImage", 130 )]
    public DynamicUrl? ScreenFlushImageUrl { get; set; }
}
