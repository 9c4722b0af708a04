/*
 * Reads and writes the desktop preference groups (general, file-content, calendar, notes, contacts
 * and home view), plus storage info, OCR availability and boost changes. Getters use GET and
 * setters POST the object as the body to the same path. The SettingSaverFor methods bundle such a
 * getter and setter pair into one saver. UpdateCalendarPreferences chains the calendar getter and
 * setter into a read-modify-write.
 */
using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Linq;
using System.Threading.Tasks;
using UID;

namespace Mosaik.API
{
    public static partial class Desktop
    {
        public static Task<StorageInformation> GetStorageInformation()
        {
            return REQ.New("desktop", "storage", "info")
                .GetAsync<StorageInformation>();
        }

        /// <summary>
        /// The reply body goes through bool.Parse, which accepts "true" or "false" in any case and
        /// throws on anything else. If the request fails, reading v.Result inside the continuation
        /// throws an AggregateException.
        /// </summary>
        public static Task<bool> IsOCRAvailable()
        {
            return REQ.New("desktop", "preferences", "is-ocr-available")
                .GetAsync()
                .ContinueWith(v => bool.Parse(v.Result));
        }

        public static Task<AppPreferences> GetGeneralPreferences()
        {
            return REQ.New("desktop", "preferences", "general")
                .GetAsync<AppPreferences>();
        }

        public static Task SetGeneralPreferences(AppPreferences generalPreferences)
        {
            return REQ.New("desktop", "preferences", "general")
                .WithBody(generalPreferences)
                .PostAsync();
        }

        public static SettingSaver<AppPreferences> SettingSaverForGeneralPreferences()
        {
            return new SettingSaver<AppPreferences>(GetGeneralPreferences, SetGeneralPreferences);
        }

        public static SettingSaver<FileContentPreferences> SettingSaverForFileContentSettings()
        {
            return new SettingSaver<FileContentPreferences>(GetFileContentSettings, SetFileContentSettings);
        }

        public static Task<FileContentPreferences> GetFileContentSettings()
        {
            return REQ.New("desktop", "preferences", "file-content")
                .GetAsync<FileContentPreferences>();
        }

        public static Task SetFileContentSettings(FileContentPreferences preferences)
        {
            return REQ.New("desktop", "preferences", "file-content")
                .WithBody(preferences)
                .PostAsync();
        }

        public static Task SetRecentHomeViewPreferences(RecentHomeViewElement[] recentHomeViewPreferences)
        {
            return REQ.New("desktop", "preferences", "home")
                .WithBody(recentHomeViewPreferences)
                .PostAsync();
        }

        /// <summary>
        /// A null calendarTasks leaves the parameter out. Otherwise the UIDs are joined with
        /// commas, so two tasks become "a,b", and an empty array sends an empty string.
        /// </summary>
        public static Task<CalendarPreferences> GetCalendarPreferences(UID128[] calendarTasks = null)
        {
            var req = REQ.New("desktop", "preferences", "calendar");
            if (calendarTasks != null)
            {
                req.WithParameter("calendarTasks",
                    string.Join(",", calendarTasks.Select(t => t.ToString())));
            }
            return req.GetAsync<CalendarPreferences>();
        }

        public static Task SetCalendarPreferences(CalendarPreferences calendarPreferences)
        {
            return REQ.New("desktop", "preferences", "calendar")
                .WithBody(calendarPreferences)
                .PostAsync();
        }

        /// <summary>
        /// Fetches with the same calendarTasks filter, lets update mutate that object, posts it
        /// back and returns it. The GET and the POST are separate requests, and if update throws,
        /// nothing is posted.
        /// </summary>
        public static async Task<CalendarPreferences> UpdateCalendarPreferences(
            System.Action<CalendarPreferences> update, UID128[] calendarTasks = null)
        {
            var current = await GetCalendarPreferences(calendarTasks);
            update(current);
            await SetCalendarPreferences(current);
            return current;
        }

        public static Task SetNotesPreferences(NotesPreferences notesPreferences)
        {
            return REQ.New("desktop", "preferences", "notes")
                .WithBody(notesPreferences)
                .PostAsync();
        }

        public static Task SetContactsPreferences(ContactsPreferences contactsPreferences)
        {
            return REQ.New("desktop", "preferences", "contacts")
                .WithBody(contactsPreferences)
                .PostAsync();
        }

        /// <summary>
        /// Posts the ChangeBoost body to desktop/adjust-boost, outside the preferences path.
        /// </summary>
        public static Task ChangeBoost(ChangeBoost change)
        {
            return REQ.New("desktop", "adjust-boost")
                .WithBody(change)
                .PostAsync();
        }
    }
}
