/*
 * Lists eleven field identifiers covering group, booking, function room, times, event type and
 * agreed attendance.
 */
namespace ZalvaTro.Download.Parsers;

public enum DelphiField
{
    GroupName,
    BookingPostAs,
    Name,
    FunctionRoomNumber,
    FunctionRoomAbbrev,
    FunctionRoomName,
    StartTime,
    EndTime,
    EventType,
    EventTypeAbbrev,
    AgreedAttendance,
}
