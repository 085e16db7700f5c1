/*
 * Prepares the display text for one inspection entry: the signed-in user's full name and the
 * inspection's start time and date.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using TorreLor.Model;
using TorreLor.Extensions;

namespace TorreLor.ViewModel.Inspections
{
    class EntryPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// These are plain auto-properties that raise no change notification, so the values
        /// LoadData sets reach the page only if they are set before it binds.
        /// </summary>
        public InspectionData InspData { get; set; }

        public string FullName { get; set; }

        public string TimeFormatted { get; set; }

        public string DateFormatted { get; set; }

        public EntryPageViewModel(BindableObject page) : base(page)
        {
        }

        public void LoadData(InspectionData inspectionData)
        {
            try
            {
                FullName = $"{App.User.FirstName} {App.User.LastName}";

                InspData = inspectionData;
                // With null input, the time and date strings keep whatever values they already
                // had.
                if (inspectionData != null)
                {
                    // Uses a 12-hour clock with AM/PM, fixed to the invariant culture; a 14:05
                    // start gives "02:05 PM". The date on the next line uses the current culture
                    // for its month name.
                    TimeFormatted = inspectionData.InspDetail.StartDayTime.ToString("hh:mm tt", CultureInfo.InvariantCulture);
                    DateFormatted = inspectionData.InspDetail.StartDayTime.ToString("dd MMM yy");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("EntryPageViewModel", "LoadData", ex);
            }
        }
    }
}
