/*
 * Creates, changes and deletes one-hour events in the device calendar through Android's calendar
 * content provider, one event per session. Every public method first awaits InitCalendarIFN, which
 * finds the target calendar once and caches its id in CalendarId. A value of -1 means no usable
 * calendar, and each method then fails with the not-found message. Each method asks the permission
 * manager for calendar access before it touches the provider. AddEvent returns the new event id,
 * and UpdateEvent and RemoveEvent later read that id from the session's calendarEventId. Provider
 * exceptions are logged and returned as the not-accessible message instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;
using CallaDex;
using RalreRel.Models;
using RalreRel.Services;
using Java.Util;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Droid.Services.DeviceCalendarManager))]
namespace RalreRel.Droid.Services
{
    class DeviceCalendarManager : IDeviceCalendarManager
    {
        /// <summary>
        /// Set when InitCalendarIFN finishes, whether the lookup found a calendar, was refused or
        /// threw, so later calls skip the lookup entirely.
        /// </summary>
        private bool IsInitialized;
        /// <summary>
        /// Id of the chosen calendar row; it stays -1 when permission was refused, no visible
        /// calendar exists or the lookup threw.
        /// </summary>
        private int CalendarId = -1;
        /// <summary>
        /// Unix epoch in UTC, the point from which the provider's start and end milliseconds are
        /// counted.
        /// </summary>
        private readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public DeviceCalendarManager()
        {
            IsInitialized = false;
        }

        /// <summary>
        /// Queries visible primary calendars first and, if there are none, any visible calendar.
        /// Results are sorted by ascending id, so the lowest id wins in each case. A refused
        /// permission leaves CalendarId at -1, and later calls do not ask again because
        /// IsInitialized is still set.
        /// </summary>
        public async Task InitCalendarIFN()
        {
            if( IsInitialized )     
            {
                return;
            }

            string[] calendarsProjection = new[] {
                       Android.Provider.CalendarContract.Calendars.InterfaceConsts.Id };

            try
            {
                bool isAllowed = await (Xamarin.Forms.DependencyService.Get<PermissionManager>()).RequestPermission_ReturnIsAllowed(Permission.Calendar);
                if (isAllowed)
                {       
                    var contentResolver = Android.App.Application.Context.ContentResolver;
                    var managedCursor = contentResolver.Query(CalendarContract.Calendars.ContentUri, calendarsProjection, "visible = 1 AND isPrimary=1", null, CalendarContract.Calendars.InterfaceConsts.Id + " ASC");
                    // When the first query is empty, its cursor is closed before the broader query
                    // replaces it, so only one cursor stays open.
                    if (managedCursor.Count == 0)
                    {
                        managedCursor.Close();
                        managedCursor = contentResolver.Query(CalendarContract.Calendars.ContentUri, calendarsProjection, "visible = 1", null, CalendarContract.Calendars.InterfaceConsts.Id + " ASC");

                    }
                    if (managedCursor.Count != 0)
                    {
                        managedCursor.MoveToFirst();
                        // Reads the Id column, which is the only projected column, from the first
                        // row.
                        CalendarId = managedCursor.GetInt(managedCursor.GetColumnIndex(calendarsProjection[0]));
                    }
                    managedCursor.Close();
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine($"Exception occured in InitCalendarIFN : {e.Message}");
                // Any failure resets the id, even one thrown after the id was read, so callers see
                // the not-found case.
                CalendarId = -1;
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Moves the date to UTC and counts milliseconds from the epoch. For example, a time one
        /// day after the epoch gives 86,400,000. A DateTime of Unspecified kind is treated as local
        /// time by ToUniversalTime.
        /// </summary>
        private long GetDateTimeMS(DateTime parDate)
        {
            return (long)((parDate.ToUniversalTime() - Epoch).TotalMilliseconds);
        }

        /// <summary>
        /// Builds the provider row for a session, attached to CalendarId and using the device's
        /// default time zone for both ends. The location is added only when it is non-empty, so an
        /// update with an empty location leaves the event's stored location as it was.
        /// </summary>
        private ContentValues CreateContentValuesForSession(OneSession parSession)
        {
            //Set the event time in epoch milli seconds
            DateTime startTime = parSession.date;
            // Every event lasts exactly one hour. For example, a session at 14:00 ends at 15:00.
            DateTime endTime = startTime.AddHours(1);

            var eventValues = new ContentValues();
            eventValues.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.CalendarId, CalendarId);
            eventValues.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.Title, parSession.title);
            eventValues.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.Description, parSession.description);
            eventValues.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.Dtstart, GetDateTimeMS(startTime));
            eventValues.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.Dtend, GetDateTimeMS(endTime));
            if( parSession.location.Length != 0 )
            {
                eventValues.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.EventLocation, parSession.location);
            }
            eventValues.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.EventTimezone, Java.Util.TimeZone.Default.ID);
            eventValues.Put(Android.Provider.CalendarContract.Events.InterfaceConsts.EventEndTimezone, Java.Util.TimeZone.Default.ID);

            return eventValues;
        }

        /// <summary>
        /// Returns a tuple of success flag, error message and event id. The id is -1 on every
        /// failure, and the message is empty on success.
        /// </summary>
        public async Task<(bool, string, long)> AddEvent(OneSession parSession)
        {
            await InitCalendarIFN();

            string errorMessage = string.Empty;

            long calendarEventId = -1;

            // This check comes before the permission request because a refused or failed
            // initialisation already leaves CalendarId at -1.
            if (CalendarId == -1)
            {
                errorMessage = Localisation.ErrorDeviceCalendarNotFound;
                return (false, errorMessage, calendarEventId);
            }

            bool isAllowed = await (Xamarin.Forms.DependencyService.Get<PermissionManager>()).RequestPermission_ReturnIsAllowed(Permission.Calendar);
            if (!isAllowed)
            {
                errorMessage = Localisation.ErrorDeviceCalendarNotAccessible;
                return (false, errorMessage, calendarEventId);
            }

            ContentValues eventValues = CreateContentValuesForSession(parSession);

            try
            {
                Android.Net.Uri uri = Android.App.Application.Context.ContentResolver.Insert(CalendarContract.Events.ContentUri, eventValues);
                // The provider returns a URI whose last segment is the new row id. A null URI or a
                // non-numeric segment throws, and the catch below reports it.
                calendarEventId = long.Parse(uri.LastPathSegment);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception in DeviceCalendarManager::AddEvent, error is {e.Message}");

                errorMessage = Localisation.ErrorDeviceCalendarNotAccessible;
                return (false, errorMessage, calendarEventId);
            }

            return (true, errorMessage, calendarEventId);
        }



        /// <summary>
        /// Overwrites the session's event with freshly built values. A session whose event id is -1
        /// counts as success without any permission request or provider call.
        /// </summary>
        public async Task<(bool, string)> UpdateEvent(OneSession parSession)
        {
            await InitCalendarIFN();

            string errorMessage = string.Empty;

            if (CalendarId == -1)
            {
                errorMessage = Localisation.ErrorDeviceCalendarNotFound;
                return (false, errorMessage);
            }

            if( parSession.calendarEventId == -1 )
            {
                // there is no event for this session
                return (true, errorMessage);
            }

            bool isAllowed = await (Xamarin.Forms.DependencyService.Get<PermissionManager>()).RequestPermission_ReturnIsAllowed(Permission.Calendar);
            if (!isAllowed)
            {
                errorMessage = Localisation.ErrorDeviceCalendarNotAccessible;
                return (false, errorMessage);
            }

            ContentValues eventValues = CreateContentValuesForSession(parSession);

            // Appending the event id to the events URI targets that single row, so no selection
            // clause is needed.
            var updateEventUri = ContentUris.WithAppendedId(CalendarContract.Events.ContentUri, parSession.calendarEventId);

            try
            {
                // The count of updated rows is ignored, so an event that no longer exists still
                // returns success.
                Android.App.Application.Context.ContentResolver.Update(updateEventUri, eventValues, null, null);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception in DeviceCalendarManager::UpdateEvent, error is {e.Message}");

                errorMessage = Localisation.ErrorDeviceCalendarNotAccessible;
                return (false, errorMessage);
            }

            return (true, errorMessage);
        }

        /// <summary>
        /// Deletes the event stored on the session, using the same calendar, event-id and
        /// permission checks as UpdateEvent.
        /// </summary>
        public async Task<(bool, string)> RemoveEvent(OneSession parSession)
        {
            await InitCalendarIFN();

            string errorMessage = string.Empty;

            if (CalendarId == -1)
            {
                errorMessage = Localisation.ErrorDeviceCalendarNotFound;
                return (false, errorMessage);
            }

            if (parSession.calendarEventId == -1)
            {
                // there is no event for this session
                return (true, errorMessage);
            }

            bool isAllowed = await (Xamarin.Forms.DependencyService.Get<PermissionManager>()).RequestPermission_ReturnIsAllowed(Permission.Calendar);
            if (!isAllowed)
            {
                errorMessage = Localisation.ErrorDeviceCalendarNotAccessible;
                return (false, errorMessage);
            }

            var deleteEventUri = ContentUris.WithAppendedId(CalendarContract.Events.ContentUri, parSession.calendarEventId);

            try
            {
                // The count of deleted rows is ignored, so deleting an event that is already gone
                // still returns success.
                Android.App.Application.Context.ContentResolver.Delete(deleteEventUri, null, null);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception in DeviceCalendarManager::RemoveEvent, error is {e.Message}");

                errorMessage = Localisation.ErrorDeviceCalendarNotAccessible;
                return (false, errorMessage);
            }

            return (true, errorMessage);
        }
    }
}
