/*
 * Lists nine field identifiers: group, room, description, times, door card, dates and event id.
 */
namespace ZalvaTro.Download.Parsers;

public enum OperaField
{
    Group,
    Room,
    EventDesc,
    StartTime,
    EndTime,
    DoorCard,
    StartDate,
    EndDate,
    EventId,
}
