/*
 * Keeps inspections in step with a device calendar through Plugin.Calendars, using Acr.UserDialogs
 * prompts and Plugin.Permissions checks. CanAddToCalendar and ChangeCalendarSetting read the
 * stored TriState choice and, when needed, run AskCalendarPermission. That method asks the user,
 * requests calendar permission, loads writable calendars and stores the chosen calendar ID in
 * PreferencesService. AddOrUpdateCalendarEntry, DeleteCalendarEntry and GetExistingCalendarEvent
 * use that ID together with an inspection-ID-to-event-ID map, which is loaded lazily from
 * LocalDataService, cached in calendarDictionary and written back after each change. Failures are
 * logged through LoggerService and become false, null or a silent return rather than exceptions.
 */
using Acr.UserDialogs;
using TorreLor.Extensions;
using TorreLor.Model;
using Plugin.Calendars;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace TorreLor.Services
{
	/// <summary>
	/// Singleton behind the calendar sync. The chosen calendar ID and the sync choice live in
	/// PreferencesService. The inspection-to-event map is kept on the device.
	/// </summary>
	public class CalendarService
	{
		#region Constructors

		/// <summary>
		/// Created on first Instance access; DisposeObject or the finalizer clears it, so the next
		/// access builds a fresh object whose map is not yet loaded.
		/// </summary>
		private static CalendarService instance = null;
		private const string keyCalendarEvents = "CalendarEvents";
		/// <summary>
		/// Inspection ID to the calendar event's ExternalID; null until Events() first runs, so
		/// readers must await Events() before touching it directly.
		/// </summary>
		private Dictionary<int, string> calendarDictionary;

		/// <summary>
		/// Filled by GetCalendarsAsync with editable calendars only; searched by name when the user
		/// picks a calendar.
		/// </summary>
		public IList<Plugin.Calendars.Abstractions.Calendar> Calendars { get; set; }

		public static CalendarService Instance { get { return instance ?? (instance = new CalendarService()); } }

		CalendarService()
		{
		}

		~CalendarService()
		{
			// Clears the static slot only if it still points at this object, so a newer instance
			// is not dropped.
			if (ReferenceEquals(instance, this))
			{
				instance = null;
			}
		}

        public static void DisposeObject()
        {
            instance = null;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// No returns false without prompting; Yes with permission still granted returns true;
        /// NotAnswered, or Yes after permission was revoked, runs the full prompt flow.
        /// </summary>
        public async Task<bool> CanAddToCalendar()
		{
			try
			{
				if (PreferencesService.AddToCalendar == TriState.No)
				{
					// User has decided not to sync inspection calendars
					return false;
				}

				// double check if user has granted this permission
				if (PreferencesService.AddToCalendar == TriState.Yes && await UserGrantedAddToCalendar())
				{
					// Add Event to Calendar
					return true;
				}

				return await AskCalendarPermission();
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}

			return false;
		}

		/// <summary>
		/// From No or NotAnswered this runs the prompt flow and returns its result. From Yes it
		/// asks whether to stop: answering No keeps sync and returns true, answering Yes stores No
		/// and returns false.
		/// </summary>
		public async Task<bool> ChangeCalendarSetting()
		{
			try
			{
				if (PreferencesService.AddToCalendar == TriState.No || PreferencesService.AddToCalendar == TriState.NotAnswered)
				{
					return await AskCalendarPermission();
				}
				else if (!await StopCalendarSync())
				{
					return true;
				}
				else
				{
					PreferencesService.AddToCalendar = TriState.No;
				}
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}

			return false;
		}

		public async Task AddOrUpdateCalendarEntry(Plugin.Calendars.Abstractions.CalendarEvent calendarEvent, int inspectionID)
		{
			string calendarID = string.Empty;
			Plugin.Calendars.Abstractions.Calendar calendar = null;

			try
			{
				calendarID = PreferencesService.CalendarID;

				if (calendarID.IsNotEmpty())
				{
					calendar = await CrossCalendars.Current.GetCalendarByIdAsync(calendarID);
				}

				if (calendar == null)
				{
					await DialogService.DisplayAlert("Alert", "Unable to access selected calendar", "OK");
					return;
				}

				// Writing into Events() loads the stored map first; an existing entry for this
				// inspection is overwritten with the event's ExternalID, then the whole map is
				// saved.
				await CrossCalendars.Current.AddOrUpdateEventAsync(calendar, calendarEvent);
				(await Events())[inspectionID] = calendarEvent.ExternalID;

				await Save();
			}
			catch (Exception ex)
			{
				Dictionary<string, string> props = new Dictionary<string, string>
				{
					{ "calendarEvent", calendarEvent.ToString() },
					{ "inspectionID", inspectionID.ToString() },
					{ "calendarID", calendarID },
					{ "Name", calendar?.Name }
				};

				LoggerService.TrackError(ex, props);
			}
		}

		public async Task DeleteCalendarEntry(int inspectionID)
		{
			try
			{
				// Loads the map into calendarDictionary, which GetCalendarExternalID and the
				// Remove below read directly.
				await Events();
				string externalID = GetCalendarExternalID(inspectionID);

				if (externalID.IsEmpty())
				{
					return;
				}

				Plugin.Calendars.Abstractions.CalendarEvent calendarEvent = await CrossCalendars.Current.GetEventByIdAsync(externalID);
				Plugin.Calendars.Abstractions.Calendar cal = await CrossCalendars.Current.GetCalendarByIdAsync(PreferencesService.CalendarID);

				// If the event or the calendar is gone from the device, nothing is deleted there,
				// but the map entry is still removed so the stale link is dropped.
				if (calendarEvent != null && cal != null)
				{
					await CrossCalendars.Current.DeleteEventAsync(cal, calendarEvent);
				}

				calendarDictionary.Remove(inspectionID);

				await Save();
			}
			catch (Exception ex)
			{
				Dictionary<string, string> props = new Dictionary<string, string>
				{
					{ "inspectionID", inspectionID.ToString() }
				};

				LoggerService.TrackError(ex, props);
			}
		}

		public async Task<Plugin.Calendars.Abstractions.CalendarEvent> GetExistingCalendarEvent(int inspectionID)
		{
			try
			{
				await Events();
				string externalID = GetCalendarExternalID(inspectionID);

				// An inspection with no stored ID returns null without querying the calendar.
				if (externalID.IsNotEmpty())
				{
					return await CrossCalendars.Current.GetEventByIdAsync(externalID);
				}
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}

			return null;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// If the user declines, the choice becomes No. If permission is refused, it becomes
		/// NotAnswered, so the question comes back next time. If permission is granted, it becomes
		/// Yes and a calendar is picked; when no calendar is available or none is picked, it
		/// reverts to NotAnswered.
		/// </summary>
		private async Task<bool> AskCalendarPermission()
		{
			try
			{
				if (!await AddToCalendar())
				{
					// User does not want their inspections added to calendar
					// remember preference
					PreferencesService.AddToCalendar = TriState.No;
					return false;
				}

				// User wants to sync their inspections with their phone's calendar
				// Now, do they want to give us permission?

				if (!await CalendarPermissionGrantedAsync())
				{
					PreferencesService.AddToCalendar = TriState.NotAnswered;
					return false;
				}

				// User has answered yes to this question
				// remember preference
				PreferencesService.AddToCalendar = TriState.Yes;

				// Get currently available calendars
				await GetCalendarsAsync();
				string[] calendarNames = GetCalendarNames();

				if (calendarNames.IsEmpty())
				{
					PreferencesService.AddToCalendar = TriState.NotAnswered;
					await DialogService.DisplayAlert("Alert", "No calendars are currently available", "Ok");

					return false;
				}

				if (calendarNames.Length == 1)
				{
					// Do not show action sheet if only 1 calendar is available
					return await SaveCalendarSettings(calendarNames.First());
				}

				string calendarName = await GetCalendarName(calendarNames);

				// "Cancel" is the cancel button text that DialogService.DisplayActionSheet adds,
				// so choosing it counts as no choice.
				if (calendarName.IsNotEmpty() && calendarName != "Cancel")
				{
					return await SaveCalendarSettings(calendarName);
				}

				PreferencesService.AddToCalendar = TriState.NotAnswered;
				await DialogService.DisplayAlert("Alert", "You must select a calendar!", "Ok");
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}

			return false;
		}

		/// <summary>
		/// Up to three tries, retrying only on NullReferenceException after waits of 100, 200 and
		/// 300 ms; any other error is logged and ends the loop. If every try fails, Calendars keeps
		/// its previous value.
		/// </summary>
		private async Task GetCalendarsAsync()
		{
			int attempt = 1;

			while (attempt <= 3)
			{
				try
				{
					var calendars = await CrossCalendars.Current.GetCalendarsAsync();

					// only get calendars currently available for write access
					Calendars = calendars.Where(c => c.CanEditEvents).ToList();
					break;
				}
				catch (NullReferenceException)
				{
					await Task.Delay(100 * attempt); // in case the issue persists, retry
					attempt++;
				}
				catch (Exception ex) // catch all others
				{
					LoggerService.TrackError(ex);
					break;
				}
			}
		}

		/// <summary>
		/// Calendars sharing a name resolve to the first match; no match gives an empty string.
		/// </summary>
		private string GetCalendarIDByName(string calendarName)
		{
			try
			{
				Plugin.Calendars.Abstractions.Calendar selectedCalendar = Calendars.FirstOrDefault(x => x.Name == calendarName);

				if (selectedCalendar != null)
				{
					return selectedCalendar.ExternalID;
				}
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}

			return string.Empty;
		}

		/// <summary>
		/// An empty name returns true with nothing stored; a name with no matching calendar alerts
		/// and returns false; an exception is logged and still yields true.
		/// </summary>
		private async Task<bool> SaveCalendarSettings(string calendarName = "")
		{
			try
			{
				if (calendarName.IsEmpty())
				{
					return true;
				}

				string defaultCalID = GetCalendarIDByName(calendarName);

				if (defaultCalID.IsEmpty())
				{
					await DialogService.DisplayAlert("Alert", "Unable to access selected calendar", "OK");
					return false;
				}

				PreferencesService.CalendarID = defaultCalID;
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}

			return true;
		}

		/// <summary>
		/// Requests permission only when it is not already granted, showing a rationale first if
		/// the platform asks for one. Any final status other than Granted or Unknown shows a denial
		/// alert before false is returned.
		/// </summary>
		private async Task<bool> CalendarPermissionGrantedAsync()
		{
			try
			{
				var result = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar);

				if (result != PermissionStatus.Granted)
				{
					if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar))
					{
						await DialogService.DisplayAlert("Calendar Permission Required",
														 "TenantApp requires permission to add " + Culture.Inspections + " to your calendar.\n" +
														 "Please permit calendar access when requested.", "OK");
					}

					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Calendar);

					// If the result has no Calendar entry, result takes the enum's default value.
					results.TryGetValue(Permission.Calendar, out result);
				}

				if (result == PermissionStatus.Granted)
				{
					return true;
				}
				else if (result != PermissionStatus.Unknown)
				{
					await DialogService.DisplayAlert("Calendar Permission Denied", "You will not be able to add TenantApp " + Culture.Inspections + " to your calendar", "OK");
				}
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}

			return false;
		}

		private string GetCalendarExternalID(int inspectionID)
		{
			try
			{
				if (calendarDictionary != null && calendarDictionary.ContainsKey(inspectionID))
				{
					return calendarDictionary[inspectionID];
				}
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}

			return string.Empty;
		}

		/// <summary>
		/// The inspection-to-event map, read from the device once, so events added before a restart
		/// can still be updated and deleted.
		/// </summary>
		private async Task<Dictionary<int, string>> Events()
		{
			// First call returns the stored map, or a new empty one when storage returns null;
			// later calls return the cached object, so edits to it reach calendarDictionary.
			return calendarDictionary ?? (calendarDictionary = await LocalDataService.Instance.Get<Dictionary<int, string>>(keyCalendarEvents) ?? new Dictionary<int, string>());
		}

		private async Task Save()
		{
			try
			{
				// A failed save is only logged, so memory and storage can differ until the next
				// successful save.
				await LocalDataService.Instance.Save(keyCalendarEvents, calendarDictionary);
			}
			catch (Exception ex)
			{
				LoggerService.TrackError(ex);
			}
		}

		private async Task<bool> StopCalendarSync()
		{
			return await DialogService.DisplayConfirm("Stop Calendar Sync", "Would you like to stop syncing " + Culture.Inspections + " to your phone's calendar?", "Yes", "No");
		}

		private async Task<bool> AddToCalendar()
		{
			return await DialogService.DisplayConfirm("Add To Calendar", "Would you like to add your " + Culture.Inspections + " to your phone's calendar?", "Yes", "No");
		}

		private Task<string> GetCalendarName(string[] calendarNames)
		{
			return DialogService.DisplayActionSheet("Select Calendar to use:", calendarNames);
		}

		private async Task<bool> UserGrantedAddToCalendar()
		{
			// Only checks the status and never requests it, so no system prompt appears.
			return await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar) == PermissionStatus.Granted;
		}

		private string[] GetCalendarNames()
		{
			return Calendars.Select(x => x.Name).ToArray();
		}
		#endregion
	}
}
