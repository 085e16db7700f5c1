/*
 * Connects the note-on-property dialog to the activity list. When the dialog closes, its handler
 * logs the event, clears the menu dimming, detaches itself, and queues a main-thread step that
 * hides the dialog and refreshes the list. The dialog's dimming event is also subscribed here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TorreLor.Services;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Logger = TorreLor.Extensions.Logger;
using TorreLor.Model;

namespace TorreLor.View
{
    public partial class ActivityListPage : ContentPage
    {
        private void ClearListHeader() => ActivityListView.Header = null;

        private void AddNoteOnPropertyEvents()
        {
            try
            {
                cvNoteOnPropertyView.DialogClosed += DialogClosedHandler;
                // A local function gives the handler a fixed reference, so it can unsubscribe
                // itself later.
                void DialogClosedHandler(object sender, string e)
                {
                    try
                    {
                        LoggerService.TrackEvent("ActivityListPage.dialogClosedHandler",
                            new Dictionary<string, string> { { "Mobile", App.User.Mobile ?? string.Empty } });
                        string note = e;
                        // The work is queued, so it can run after the dimming reset and
                        // unsubscribe below.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                cvNoteOnPropertyView.IsVisible = false;
                                ActivityListView.RefreshCommand.Execute(null);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("ActivityListPage", "AddNoteOnPropertyEvents_OnMainThread", ex);
                            }
                        });
                        vm.DimmingMenu = false;
                        // Removing the handler means each call to AddNoteOnPropertyEvents reacts
                        // to one dialog close only, so the next opening must subscribe again.
                        cvNoteOnPropertyView.DialogClosed -= DialogClosedHandler;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("ActivityListPage", "AddNoteOnPropertyEvents", ex);
                    }
                }
                cvNoteOnPropertyView.OnDimmingMenu += NoteOnProperty_DimmingMenu;
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "AddNoteOnPropertyEvents", ex);
            }
        }
    }
}
