// Mosaik.Schema: calendars, events and time zones.
namespace Mosaik.Schema
{
    public class CalendarData
    {
    }

    public class CalendarEventImported
    {
    }

    public class CalendarEventUpdateData
    {
    }

    public class TimeZoneInfoData
    {
    }

    public enum CalendarEventAttendanceTypes
    {
    }

    public enum CalendarEventRecurrentEventEditType
    {
    }

    public class CalendarDateRange
    {
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }
    }
}
