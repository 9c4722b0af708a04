using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>
    /// Web API calls related to notifications.
    /// </summary>
    public static class Notifications
    {
        /// <summary>
        /// Creates a new notification for the given group's UID.
        /// </summary>
        public static Task NewGroupNotification(string title, string htmlContent, string jsonContent,
            NotificationAccess access, DateTimeOffset? expires, UID128 groupUID)
        {
            // The restriction sets are sent as null, so the group in the route is the only
            // audience given.
            return REQ.New("notifications", "group", groupUID, "new").WithBody(new Notification
            {
                Title = title,
                HtmlContent = htmlContent,
                JsonContent = jsonContent,
                Access = access,
                ExpiresAtUtc = expires,
                UsersToRestrictTo = null,
                GroupsToRestrictTo = null
            }).PostAsync();
        }

        /// <summary>
        /// Creates a new notification, optionally restricted to the given users and groups.
        /// </summary>
        public static Task NewNotification(string title, string htmlContent, string jsonContent,
            NotificationAccess access, DateTimeOffset? expires,
            HashSet<UID128> usersToRestrictTo,
            HashSet<UID128> groupsToRestrictTo)
        {
            // Either set may be null, which sends no restriction for that kind.
            return REQ.New("notifications", "new").WithBody(new Notification
            {
                Title = title,
                HtmlContent = htmlContent,
                JsonContent = jsonContent,
                Access = access,
                ExpiresAtUtc = expires,
                UsersToRestrictTo = usersToRestrictTo,
                GroupsToRestrictTo = groupsToRestrictTo
            }).PostAsync();
        }

        /// <summary>
        /// Removes a notification for current account.
        /// </summary>
        public static Task DeleteNotification(UID128 notificationUID)
        {
            // This removes the notification for the current account only, through the DELETE verb
            // on its UID.
            return REQ.New("notifications", notificationUID).DeleteAsync();
        }

        /// <summary>
        /// Marks the given notifications as read.
        /// </summary>
        public static Task MarkMultipleAsRead(ReadOnlyArray<UID128> notificationUIDs)
        {
            // All UIDs go in a single PUT body, so there is one request however many notifications
            // are marked.
            return REQ.New("notifications", "markmultipleasread").WithBody(notificationUIDs).PutAsync();
        }


        /// <summary>
        /// Marks the given notification as read.
        /// </summary>
        public static Task MarkAsRead(UID128 notificationUID)
        {
            return REQ.New("notifications", "markasread", notificationUID).PutAsync();
        }

        /// <summary>
        /// Sends a suggestion (and email) about a node/edge that is either wrong, incomplete or duplicated.
        /// </summary>
        public static Task SendSuggestion(SuggestionData suggestion)
        {
            return REQ.New("notifications", "suggestion").WithBody(suggestion).PostAsync();
        }

        /// <summary>
        /// Fetches all notifications for the current user.
        /// </summary>
        public static Task<NotificationList> ListNotifications()
        {
            return REQ.New("notifications").GetAsync<NotificationList>();
        }
    }
}
