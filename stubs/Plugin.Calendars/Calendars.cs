// Stand-in for the Plugin.Calendars package (not served here): only the members the app calls.
// The phone's calendar is a real store on this machine: one editable local calendar "TorreLor" and its
// events, kept as JSON in <LocalApplicationData>/TorreLor/calendar.json. Each add, update and delete is
// also reported as one line ("calendar add|update|delete <Name> <yyyy-MM-dd HH:mm>") through MessagingCenter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Calendars.Abstractions;
using Xamarin.Forms;

namespace Plugin.Calendars
{
    public static class CrossCalendars
    {
        public static CalendarsImplementation Current { get; } = new CalendarsImplementation();
    }

    public sealed class CalendarsImplementation
    {
        const string LocalCalendarID = "torrelor-local";
        const string LocalCalendarName = "TorreLor";

        readonly object gate = new object();

        internal CalendarsImplementation()
        {
        }

        static string StorePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorreLor", "calendar.json");

        public Task<IList<Calendar>> GetCalendarsAsync()
        {
            lock (gate)
            {
                IList<Calendar> calendars = Load().Calendars.Select(Copy).ToList();
                return Task.FromResult(calendars);
            }
        }

        /// <summary>Null when no calendar has that ID.</summary>
        public Task<Calendar> GetCalendarByIdAsync(string externalID)
        {
            lock (gate)
            {
                var calendar = Load().Calendars.FirstOrDefault(c => c.ExternalID == externalID);
                return Task.FromResult(calendar == null ? null : Copy(calendar));
            }
        }

        /// <summary>Null when no event has that ID.</summary>
        public Task<CalendarEvent> GetEventByIdAsync(string externalID)
        {
            lock (gate)
            {
                var stored = Load().Events.FirstOrDefault(e => e.Event.ExternalID == externalID);
                return Task.FromResult(stored == null ? null : Copy(stored.Event));
            }
        }

        /// <summary>
        /// An event with no ExternalID is added and given one (written back into the caller's object);
        /// an event with an ExternalID replaces the stored event of that ID.
        /// </summary>
        public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent)
        {
            if (calendar == null) throw new ArgumentNullException(nameof(calendar));
            if (calendarEvent == null) throw new ArgumentNullException(nameof(calendarEvent));
            if (calendarEvent.End < calendarEvent.Start)
                throw new ArgumentException("The event ends before it starts.", nameof(calendarEvent));

            string action;

            lock (gate)
            {
                var store = Load();
                var target = store.Calendars.FirstOrDefault(c => c.ExternalID == calendar.ExternalID)
                             ?? throw new ArgumentException($"No calendar with ID '{calendar.ExternalID}'.", nameof(calendar));

                if (!target.CanEditEvents)
                    throw new UnauthorizedAccessException($"Calendar '{target.Name}' is read-only.");

                if (string.IsNullOrEmpty(calendarEvent.ExternalID))
                {
                    calendarEvent.ExternalID = Guid.NewGuid().ToString("N");
                    store.Events.Add(new StoredEvent { CalendarID = target.ExternalID, Event = Copy(calendarEvent) });
                    action = "add";
                }
                else
                {
                    int index = store.Events.FindIndex(e => e.Event.ExternalID == calendarEvent.ExternalID);
                    if (index < 0)
                        throw new ArgumentException($"No event with ID '{calendarEvent.ExternalID}'.", nameof(calendarEvent));

                    store.Events[index] = new StoredEvent { CalendarID = target.ExternalID, Event = Copy(calendarEvent) };
                    action = "update";
                }

                Save(store);
            }

            Report(action, calendarEvent);
            return Task.CompletedTask;
        }

        /// <summary>False when the calendar holds no event with that ID.</summary>
        public Task<bool> DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent)
        {
            if (calendar == null) throw new ArgumentNullException(nameof(calendar));
            if (calendarEvent == null) throw new ArgumentNullException(nameof(calendarEvent));

            int removed;

            lock (gate)
            {
                var store = Load();
                removed = store.Events.RemoveAll(e => e.CalendarID == calendar.ExternalID
                                                      && e.Event.ExternalID == calendarEvent.ExternalID);
                if (removed > 0)
                    Save(store);
            }

            if (removed > 0)
                Report("delete", calendarEvent);

            return Task.FromResult(removed > 0);
        }

        void Report(string action, CalendarEvent calendarEvent)
        {
            MessagingCenter.Send<object, string>(this, "StandIn",
                $"calendar {action} {calendarEvent.Name} {calendarEvent.Start:yyyy-MM-dd HH:mm}");
        }

        static Store Load()
        {
            Store store = null;

            if (File.Exists(StorePath))
                store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(StorePath));

            store ??= new Store();
            store.Calendars ??= new List<Calendar>();
            store.Events ??= new List<StoredEvent>();

            // When the store holds no calendar yet, this stub makes the one editable local
            // calendar in memory, and it reaches disk only when the first event is saved;
            // Plugin.Calendars lists the calendars already on the device instead.
            if (store.Calendars.Count == 0)
                store.Calendars.Add(new Calendar { ExternalID = LocalCalendarID, Name = LocalCalendarName, CanEditEvents = true });

            return store;
        }

        static void Save(Store store)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            string temp = StorePath + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(store, Formatting.Indented));
            if (File.Exists(StorePath))
                File.Replace(temp, StorePath, null);
            else
                File.Move(temp, StorePath);
        }

        static Calendar Copy(Calendar c) =>
            new Calendar { Name = c.Name, ExternalID = c.ExternalID, CanEditEvents = c.CanEditEvents };

        static CalendarEvent Copy(CalendarEvent e) => new CalendarEvent
        {
            Name = e.Name,
            Start = e.Start,
            End = e.End,
            AllDay = e.AllDay,
            Location = e.Location,
            Description = e.Description,
            ExternalID = e.ExternalID
        };

        sealed class Store
        {
            public List<Calendar> Calendars { get; set; }

            public List<StoredEvent> Events { get; set; }
        }

        sealed class StoredEvent
        {
            public string CalendarID { get; set; }

            public CalendarEvent Event { get; set; }
        }
    }
}

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string Name { get; set; }

        public string ExternalID { get; set; }

        public bool CanEditEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Name { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool AllDay { get; set; }

        public string Location { get; set; }

        public string Description { get; set; }

        public string ExternalID { get; set; }

        public override string ToString() => $"{Name} {Start:yyyy-MM-dd HH:mm}-{End:yyyy-MM-dd HH:mm} [{ExternalID}]";
    }
}
