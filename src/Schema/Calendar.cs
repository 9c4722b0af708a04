// Mosaik.Schema: calendars, events and time zones.
namespace Mosaik.Schema
{
    /// <summary>
    /// Empty like most types here; its JSON fields live only in the inherited Fields dictionary.
    /// </summary>
    public class CalendarData : PlainObject
    {
    }

    public class CalendarEventImported : PlainObject
    {
    }

    public class CalendarEventUpdateData : PlainObject
    {
    }

    public class TimeZoneInfoData : PlainObject
    {
    }

    public enum CalendarEventAttendanceTypes
    {
    }

    public enum CalendarEventRecurrentEventEditType
    {
    }

    public class CalendarDateRange : PlainObject
    {
        /// <summary>
        /// Not nullable, so a range that was never set serializes as DateTimeOffset.MinValue.
        /// </summary>
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }
    }
}
