/*
 * Describes one property inspection booking and derives its start time, end time and countdown
 * text. When SlotsEnabled is true and InspectionSlotNo is above 1, the booking is one slot of a
 * longer run. In that case Duration becomes SlotDuration, and both start times are pushed forward
 * by SlotDuration times the number of slots before it. The local start is kept as a string,
 * serialized under the StartDayTime key, and parsed back on each read. Set the slot fields before
 * assigning StartDayTime, because the setter uses them to remove the offset.
 */
using Newtonsoft.Json;
using System;

namespace TorreLor.Model
{
    public class InspectionModel
    {

        public int ID { get; set; }

        public int PropertyID { get; set; }

        int duration;

        /// <summary>
        /// Slot 1, or a booking with slots off, uses the stored duration, not SlotDuration.
        /// </summary>
        public int Duration
        {
            get
            {
                if (this.SlotsEnabled && InspectionSlotNo > 1)
                {
                    return this.SlotDuration;
                }
                else
                {
                    return duration;
                }
            }
            set
            {
                duration = value;
            }
        }

        public int EnquiryID { get; set; }

        public bool IsCancelled { get; set; }

        public System.Guid EnquiryGUID { get; set; }

        public InspectionStatus EnquiryInspectionStatus { get; set; }

        public System.DateTime StartDayTimeUTC { get; set; }

        public System.DateTime EndDayTimeUTC
        {
            get
            {
                // Derived from the stored UTC start, shifted to the booked slot's start.
                var start = this.StartDayTimeUTC;

                if (this.SlotsEnabled && InspectionSlotNo > 1)
                {
                    // Example: slot 3 with a 15 minute SlotDuration moves a 10:00 start to 10:30,
                    // and the end becomes 10:45.
                    start = start.AddMinutes(this.SlotDuration * (InspectionSlotNo - 1));
                }

                return start.AddMinutes(this.Duration);
            }
        }

        [JsonProperty("StartDayTime")]
        public string StartDayTimeString { set; get; }

        [JsonIgnore]
        public System.DateTime StartDayTime
        {
            get
            {
                // DateTime.Parse and the setter's ToString both use the current culture, so the
                // string round-trips only under the same culture; a null string throws.
                var start = DateTime.Parse(this.StartDayTimeString);

                if (this.SlotsEnabled && InspectionSlotNo > 1)
                {
                    start = start.Add(TimeSpan.FromMinutes(this.SlotDuration * (InspectionSlotNo - 1)));
                }

                return start;
            }
            set
            {
                // Removes the slot offset before storing, since the getter adds it back.
                if (this.SlotsEnabled && InspectionSlotNo > 1)
                {
                    value = value.AddMinutes(-this.SlotDuration * (InspectionSlotNo - 1));
                }

                this.StartDayTimeString = value.ToString();
            }
        }

        public System.DateTime EndDayTime
        {
            get
            {
                return this.StartDayTime.AddMinutes(this.Duration);
            }
        }

        public System.Guid UserID { get; set; }

        public string Initials { get; set; }

        public bool SlotsEnabled { get; set; }
        public int SlotDuration { get; set; }
        public int SlotMaxProspects { get; set; }

        public int InspectionSlotNo { get; set; }

        public string EnquirySource { get; set; }

        public string TimeUntilInspection
        {
            get
            {
                // Only a booking that starts on today's UTC date, has not yet ended and is not
                // cancelled gets any text; otherwise the result is empty.
                if (DateTime.UtcNow.Date != this.StartDayTimeUTC.Date || DateTime.UtcNow > this.EndDayTimeUTC || this.IsCancelled)
                {
                    return "";
                }

                if (DateTime.UtcNow > this.EndDayTimeUTC)
                {
                    return "";
                }

                if (DateTime.UtcNow >= this.StartDayTimeUTC && DateTime.UtcNow <= this.EndDayTimeUTC)
                {
                    return "now";
                }

                var difference = this.StartDayTimeUTC - DateTime.UtcNow;
                // Hours is the hour component, not the total, but a same-day start is less than 24
                // hours away; for example, 1 h 30 min gives "in 1 hr".
                if (difference.Hours >= 1)
                {
                    return "in " + difference.Hours.ToString() + (difference.Hours == 1 ? " hr" : " hrs");
                }

                if (difference.Minutes >= 1)
                {
                    return "in " + difference.Minutes.ToString() + (difference.Minutes == 1 ? " min" : " mins");
                }

                return "in " + difference.Seconds.ToString() + (difference.Seconds == 1 ? " sec" : " secs");
            }
        }
    }
}
