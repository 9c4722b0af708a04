/*
 * Client calls for calendar sync, calendar and event listing, event editing and attendance, and
 * time zone lookup. Each method builds one request and returns its task. ListTimeZones is the
 * exception: it keeps the time zone request in a static field, so the app fetches the list once
 * and then reuses it.
 */
using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tesserae;
using UID;
using H5.Core;

namespace Mosaik.API
{
    public static class Calendar
    {
        public static Task ForceSync()
        {
            var req = REQ.New("calendar", "refresh");

            return req.PostAsync();
        }
        
        public static Task<ReadOnlyArray<CalendarEventImported>> ListNowEvents()
        {
            var req = REQ.New("calendar", "now", "events");

            return req.GetAsync<ReadOnlyArray<CalendarEventImported>>();
        }

        public static Task<CalendarData[]> ListCalendar()
        {
            var req = REQ.New("calendar");

            return req.GetAsync<CalendarData[]>();
        }

        public static Task<ReadOnlyArray<UID128>> ListCalendarTaskUIDs()
        {
            var req = REQ.New("calendar", "task-uids");

            return req.GetAsync<ReadOnlyArray<UID128>>();
        }

        /// <summary>
        /// The date window travels in a CalendarDateRange body through POST, not as query
        /// parameters, so this listing is a POST even though it only reads.
        /// </summary>
        public static Task<ReadOnlyArray<CalendarEventImported>> ListCalendarEvents(UID128 calendarUID, DateTimeOffset start, DateTimeOffset end)
        {
            var req = REQ.New("calendar", calendarUID, "events");

            var range = new CalendarDateRange { Start = start, End = end };

            return req
                .WithBody(range)
                .PostAsync<ReadOnlyArray<CalendarEventImported>>();
        }

        /// <summary>
        /// Same window shape as ListCalendarEvents, but keyed by a contact or organization UID
        /// instead of a calendar UID.
        /// </summary>
        public static Task<ReadOnlyArray<CalendarEventImported>> ListCalendarEventsForContactOrOrganization(
            UID128 contactOrOrganizationUID, DateTimeOffset start, DateTimeOffset end)
        {
            var req = REQ.New("calendar", contactOrOrganizationUID, "events-for-contact-or-organization");

            var range = new CalendarDateRange { Start = start, End = end };

            return req
                .WithBody(range)
                .PostAsync<ReadOnlyArray<CalendarEventImported>>();
        }

        /// <summary>
        /// The calendar UID goes as a parameter here rather than as a path segment, unlike
        /// GetCalendar and ListCalendarEvents.
        /// </summary>
        public static Task ChangeVisibility(UID128 calendarUID, bool hide)
        {
            var req = REQ.New("calendar", "change-visibility")
                .WithParameter("calendarUID", calendarUID)
                .WithParameter("hide", hide.ToString());

            return req.PostAsync();
        }

        public static Task<string> GetFirstDayOfWeek(UID128 calendarUID)
        {
            var req = REQ.New("calendar", calendarUID, "first-day-of-week");

            return req.GetAsync<string>();
        }

        public static Task<CalendarData> GetCalendar(UID128 calendarUID)
        {
            var req = REQ.New("calendar", calendarUID);

            return req.GetAsync<CalendarData>();
        }

        public static Task<CalendarEventImported> GetEvent(UID128 eventUID, bool fetchRecurrence)
        {
            var req = REQ.New("calendar", "event", eventUID)
                .WithParameter("fetchRecurrence", fetchRecurrence.ToString());

            return req.GetAsync<CalendarEventImported>();
        }

        public static Task Update(UID128 eventUID, CalendarEventUpdateData updateData)
        {
            var req = REQ.New("calendar", "event", eventUID);

            return req.WithBody(updateData).PostAsync();
        }

        /// <summary>
        /// The edit type is sent as the enum member name; Delete and ChangeAttendance share this
        /// parameter for recurring events.
        /// </summary>
        public static Task Delete(UID128 eventUID, CalendarEventRecurrentEventEditType recurrentEventEditType)
        {
            var req = REQ.New("calendar", "event", eventUID)
                    .WithParameter("recurrentEventEditType", recurrentEventEditType.ToString());

            return req.DeleteAsync();
        }

        public static Task ChangeAttendance(UID128 eventUID, CalendarEventRecurrentEventEditType recurrentEventEditType,
            CalendarEventAttendanceTypes attendanceType)
        {
            var req = REQ.New("calendar", "event", eventUID, "change-attendance")
                    .WithParameter("recurrentEventEditType", recurrentEventEditType.ToString())
                    .WithParameter("attendanceType", attendanceType.ToString());

            return req.PostAsync();
        }


        /// <summary>
        /// Create and Update send the same CalendarEventUpdateData body; Create has no event UID
        /// because the event does not exist yet.
        /// </summary>
        public static Task Create(CalendarEventUpdateData updateData)
        {
            var req = REQ.New("calendar", "event", "create");

            return req.WithBody(updateData).PostAsync();
        }

        /// <summary>
        /// Holds the pending or finished time zone request, shared by all callers; it stays null
        /// until the first ListTimeZones call.
        /// </summary>
        static Task<Dictionary<string, TimeZoneInfoData>> _fetchedTimeZones;
        public static async Task<Dictionary<string, TimeZoneInfoData>> ListTimeZones()
        {
            // Refetches only when nothing is cached or the last attempt faulted. For example, a
            // first call starts the request, and a second call made during loading awaits the same
            // task. After a network failure, the next call starts a new request, while a
            // successful result is reused for as long as the static field lives.
            if (_fetchedTimeZones == null || _fetchedTimeZones.IsFaulted)
            {
                _fetchedTimeZones = REQ.New("calendar", "time-zones").GetAsync<Dictionary<string, TimeZoneInfoData>>();
            }

            return await _fetchedTimeZones;
        }
    }
}
