/*
 * Names eleven record fields: group and room, times, event dates, ids, booking code and post-as
 * text.
 */
namespace ZalvaTro.Download.Parsers;

public enum DaylightField
{
    GroupName,
    RoomName,
    StartTime,
    EndTime,
    EventPostAs,
    MoreData,
    BeginEventDate,
    EndEventDate,
    EventId,
    BookingCode,
    EventPostAsFull,
}
