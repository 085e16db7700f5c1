/*
 * Saves the user's preferences when the confirm button is clicked, awaiting the save so the UI
 * thread is not blocked.
 */
using System;
using TorreLor.Services;
using TorreLor.ViewModel.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Profile
{
    /// <summary>
    /// EditPreferencesPage
    /// </summary>
    public partial class EditPreferencesPage : ContentPage
    {
        /// <summary>
        /// Declared async void so it can match the click event's handler signature while still
        /// awaiting the save.
        /// </summary>
        private async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            await SaveUserPreferences();
        }
    }
}
