/*
 * End-to-end xUnit tests drive a scripted app session through inspection booking, enquiries,
 * organising a day, the entry pass and the phone calendar, then check both the rendered screen
 * text and the in-memory back-end state behind it. Each test builds its session through SignedIn,
 * which signs a first session in, edits the new user and optional back-end data under the state's
 * Gate lock, and returns the session from WithCompletedPreferences. Screen lines are addressed by
 * the number that prefixes each rendered line, found with Line and Lines. Times are compared after
 * converting slot UTC starts to the machine's local zone. The rule tests post booking requests
 * straight to the API over HTTP, sometimes as a second user.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using TorreLor.Api;
using TorreLor.Extensions;
using Xunit;

namespace TorreLor.Tests
{
    /// <summary>Inspections, bookings, enquiries, organise and calendar.</summary>
    [Collection(AppCollection.Name)]
    public class InspectionTests
    {
        const string Crown = "3/45 Crown Street, Surry Hills";     // 101, Harbour City: no questions, no pre-approval
        const string Albion = "27 Albion Street, Surry Hills";     // 104, Harbour City: pre-approval
        const string Riley = "8/101 Riley Street, Surry Hills";    // 103: no times
        /// <summary>
        /// Invariant culture keeps the day names and AM/PM text the tests build from varying with
        /// the machine's culture.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // ------------------------------------------------------------ jobs

        [Fact]
        public void Booked_inspections_show_on_their_day_with_the_other_free_times_between()
        {
            // The booking is made on the back end during setup, so the list already holds it when
            // the app starts; it takes the earliest slot of property 101.
            using var app = SignedIn(b => Book(b, 101, Slots(b.State, 101)[0].StartUTC));
            // Slot re-reads the slots sorted by start, so index 0 is the same slot booked in
            // setup.
            var booked = Slot(app, 101, 0);
            app.Do("tap [Inspections]");
            GoToDay(app, booked.StartUTC);
            // Row fields are separated by " | ", so the space between the hour and AM/PM is also
            // turned into an escaped separator; for example 9:30 AM becomes the pattern 9:30 \|
            // AM. Regex.Escape keeps the address literal.
            Assert.Matches($@"\[row\] {Time(booked.StartUTC).Replace(" ", @" \| ")} \| {Regex.Escape(Crown)} \| \(inspections_icon_filled.png\) \| Booked", app.Screen);
            // Passing after makes Line pick the first matching line below the address row, so the
            // tapped button belongs to that row.
            Assert.Contains(">> maps -33.8826,151.2139 3/45 Crown Street, Surry Hills", app.Do($"tap {Line(app, "[button] image", after: Crown)}"));   // Directions
            Assert.Contains(">> browser google.navigation:q=3%2F45+Crown+Street", app.Do($"tap {Line(app, "[action] Map", after: Crown)}"));

            var free = Slot(app, 104, 0);   // Albion Street's first time, on a day without bookings
            // Calendar days are local, so the dates are compared after conversion; when both times
            // fall on one local day the count check is skipped.
            if (Local(free.StartUTC).Date != Local(booked.StartUTC).Date)
            {
                GoToDay(app, free.StartUTC);
                Assert.Contains("1 more inspection time available", app.Screen);
            }
        }

        [Fact]
        public void Tomorrows_bookings_are_confirmed_through_the_link_and_in_the_list_where_one_is_cancelled()
        {
            using var app = SignedIn(b =>
            {
                // Both slots are placed at tomorrow's UTC date plus 9 and 12 hours, then booked.
                Book(b, 101, AddSlot(b, 101, DateTime.UtcNow.Date.AddDays(1).AddHours(9)).StartUTC);
                Book(b, 102, AddSlot(b, 102, DateTime.UtcNow.Date.AddDays(1).AddHours(12)).StartUTC);
            });
            app.Do("link https://www.torrelor.example/confirmbookedinspections");
            Assert.Contains("== ConfirmBookedInspectionsPage", app.Screen);
            Assert.Contains("12 Bourke Street", app.Screen);
            // Confirming the row after the Crown address should remove that booking from the
            // confirm page.
            app.Do($"tap {Line(app, "[tap] Confirm", after: Crown)}");
            Assert.Equal(436, Inspection(app, 101).Status);   // ConfirmedSMSReply
            Assert.DoesNotContain(Crown, app.Screen);

            app.Do("back");
            app.Do("tap [Inspections]");
            GoToDay(app, DateTime.UtcNow.AddDays(1));
            // The numbers of Confirm lines after the Crown row are cut off at the line number of
            // the other booking's row, so this asserts that the confirmed Crown row shows no
            // Confirm action of its own.
            Assert.Empty(Lines(app, "[action] Confirm", after: Crown).TakeWhile(n => n < Line(app, "12 Bourke Street")));
            app.Do($"tap {Line(app, "[action] Confirm", after: "12 Bourke Street")}");   // the reminded one
            Assert.Equal(436, Inspection(app, 102).Status);
            // Cancel is asked to be confirmed, and "answer Yes" accepts it.
            app.Do($"tap {Line(app, "[action] Cancel", after: Crown)}");
            app.Do("answer Yes");
            // The record drops out of Inspection's filter while the enquiry keeps the cancelled
            // status checked next.
            Assert.Null(Inspection(app, 101));
            Assert.Equal(1010, Enquiry(app, 101).InspectionStatusID);   // CancelledProspect
            Assert.Contains("Cancelled", app.Screen);

            app.Do("link https://www.torrelor.example/confirmbookedinspections");
            // The text returned by the "wait" step is searched, since both of tomorrow's bookings
            // are now confirmed or cancelled.
            Assert.Contains("You have no unconfirmed inspections scheduled for tomorrow", app.Do("wait"));
        }

        [Fact]
        public void A_time_is_booked_from_the_list_after_giving_a_name_and_email()
        {
            // named: false leaves the new user without first name, last name and email, so booking
            // asks for them.
            using var app = SignedIn(named: false);
            app.Do($"tap {Line(app, "[tap] Book Inspection", after: Crown)}");
            var first = Slot(app, 101, 0);
            Assert.Contains($"[picker] {Time(first.StartUTC)}-", app.Screen);
            app.Do("tap [Book inspection time]");
            Assert.Contains("More information required!", app.Screen);
            // The three entry fields sit on the three lines directly above the Re-Submit button,
            // so they are typed by offset from its line number: first name, last name, then email.
            var resubmit = Line(app, "[tap] Re-Submit");
            app.Do($"type {resubmit - 3} Ada");
            app.Do($"type {resubmit - 2} Lovelace");
            app.Do($"type {resubmit - 1} ada@example.com");
            app.Do("tap [Re-Submit]");
            app.Do("answer No");   // no calendar
            Assert.Contains("alert \"Booked\"", app.Screen);
            // The booking uses the first time the picker showed.
            Assert.Equal(first.ID, Inspection(app, 101).SlotID);
            var user = User(app);
            Assert.Equal(("Ada", "Lovelace", "ada@example.com"), (user.FirstName, user.LastName, user.Email));
        }

        [Fact]
        public void Times_not_suitable_and_times_requested_reach_the_agent_as_enquiries()
        {
            using var app = SignedIn();
            app.Do($"tap {Line(app, "[tap] Book Inspection", after: Crown)}");
            app.Do("tap [circle_plus_orange.png]");     // closing the picker the first time
            Assert.Contains("Times not suitable?", app.Screen);
            app.Do("type [editor] Any weekday after 6pm");
            app.Do("tap [Request times]");
            Assert.Contains("alert \"Requested\"", app.Screen);
            // Enquiry returns the latest enquiry for this user and property, so it reflects the
            // request just sent.
            var e = Enquiry(app, 101);
            Assert.Equal((425, "Any weekday after 6pm"), (e.InspectionStatusID, e.Message));   // TimesNotSuitable

            app.Do("answer OK");
            // Property 103 has no times, so its row offers a request instead of a booking.
            app.Do($"tap {Line(app, "[tap] Request Inspection", after: Riley)}");
            Assert.Contains("Request a time to suit you", app.Screen);
            app.Do("type [editor] Saturday morning");
            app.Do("tap [Request times]");
            Assert.Contains("alert \"Requested\"", app.Screen);
            e = Enquiry(app, 103);
            Assert.Equal((10, "Saturday morning"), (e.InspectionStatusID, e.Message));          // NewEnquiry
        }

        [Fact]
        public void A_failed_prequalification_answer_is_refused_and_a_passing_one_books()
        {
            // A different suburb in the preferences makes the list show that suburb's properties.
            using var app = SignedIn(suburb: "Fitzroy");
            app.Do($"tap {Line(app, "[tap] (restricted_access_icon_white.png) | Book Inspection", after: "5/120 Brunswick Street")}");
            app.Do("tap [Book inspection time]");
            Assert.Contains("Extra Info", app.Screen);
            Assert.Contains("Can you show an income of at least three times the rent?", app.Screen);
            // The two answer pickers are found in screen order; index 0 is the first question's
            // picker.
            var pickers = Lines(app, "[picker]  (");
            app.Do($"pick {pickers[0]} 0");
            app.Do($"pick {pickers[1]} 1");          // "No" where "Yes" is required
            app.Do("tap [[button] Book inspection time]");
            Assert.Contains("alert \"Registration Failed\"", app.Screen);
            // The refused answers leave no booking on property 109, and the back-end message log
            // records the failing answer.
            Assert.Null(Inspection(app, 109));
            Assert.Contains("did not pre-qualify for 5/120 Brunswick Street, Fitzroy: Can you show an income of at least three times the rent? No", Log(app));

            app.Do("answer Ok");
            app.Do($"tap {Line(app, "[tap] (restricted_access_icon_white.png) | Book Inspection", after: "5/120 Brunswick Street")}");
            app.Do("tap [Book inspection time]");
            pickers = Lines(app, "[picker]  (");
            app.Do($"pick {pickers[0]} 1");
            app.Do($"pick {pickers[1]} 0");
            app.Do("tap [[button] Book inspection time]");
            app.Do("answer No");
            Assert.Contains("alert \"Booked\"", app.Screen);
            Assert.NotNull(Inspection(app, 109));
            // The assert requires the state to hold only the passing answers, read under the Gate
            // lock.
            var s = ApiServer.StateOf(app.Api);
            lock (s.Gate) Assert.Equal(new[] { "Within a month", "Yes" }, s.PrequalAnswers.Select(a => a.Answer.Answer).ToArray());
        }

        [Fact]
        public void Without_pre_approval_the_popup_offers_to_apply_then_books()
        {
            using var app = SignedIn();
            // With no after text, Line takes the first restricted Book Inspection row on the
            // screen.
            app.Do($"tap {Line(app, "[tap] (restricted_access_icon_white.png) | Book Inspection")}");
            Assert.Contains("requires you to have submitted an application with pre-approval", app.Screen);
            app.Do("tap [[tap] Apply]");
            Assert.Contains("Please check your email for the Application Form", app.Screen);
            Assert.Contains($"application form for {Albion}", Log(app));
            app.Do("tap [[tap] OK]");

            // The second tap now reaches time selection instead of the pre-approval popup.
            app.Do($"tap {Line(app, "[tap] (restricted_access_icon_white.png) | Book Inspection")}");
            Assert.Contains("Select a day and time to Inspect", app.Screen);
        }

        [Fact]
        public void The_property_page_banner_follows_a_booking_its_change_and_its_cancel()
        {
            using var app = SignedIn();
            // The property row is found by its icons, status text and price.
            app.Do($"tap {Line(app, "[tap] (heart_outline.png) | (hide_icon.png) | Updated | $750")}");
            Assert.Contains("== PropertyPage", app.Screen);
            app.Do("tap [[button] Book Inspection]");
            app.Do("tap [Book inspection time]");
            // No declines the calendar, as in the list booking; the next two answers dismiss the
            // dialogs that follow.
            app.Do("answer No");
            app.Do("answer Cancel");
            app.Do("answer OK");
            var first = Slot(app, 101, 0);
            Assert.Contains("Inspection Scheduled", app.Screen);
            // The banner shows the hour, minutes and AM/PM with no space, then the short day and
            // date.
            Assert.Contains(Local(first.StartUTC).ToString("h:mmtt ddd, d MMM", Inv), app.Screen);

            app.Do("tap [[tap] Edit]");
            Assert.Contains($"You have an existing inspection on {Local(first.StartUTC).ToString("ddd, d MMM", Inv)} at {Time(first.StartUTC)}", app.Screen);
            app.Do("tap [Change | booking]");
            // Index 1 in the picker is the second time, which matches Slot index 1 read below.
            app.Do($"pick {Line(app, "[picker] ")} 1");
            app.Do("tap [Change inspection time]");
            app.Do("answer Cancel");
            app.Do("answer OK");
            var second = Slot(app, 101, 1);
            Assert.Contains(Local(second.StartUTC).ToString("h:mmtt ddd, d MMM", Inv), app.Screen);
            // The change leaves a live booking on the second slot.
            Assert.Equal(second.ID, Inspection(app, 101).SlotID);

            app.Do("tap [[tap] Edit]");
            Assert.Contains("toast Moved property to Activity 'Cancelled'", app.Do("tap [Cancel | booking]"));
            Assert.Contains("Status: Cancelled", app.Screen);
            Assert.Null(Inspection(app, 101));
        }

        [Fact]
        public void A_day_is_organised_from_its_divider_and_confirmed_after_the_agents_questions()
        {
            // Tomorrow here is the next UTC midnight; both slots are added at 9 and 11 hours after
            // it.
            var tomorrow = DateTime.UtcNow.Date.AddDays(1);
            // Assigned inside the setup lambda so their IDs and starts can be checked after the
            // app restarts.
            InspectionSlot brunswick = null, gertrude = null;
            using var app = SignedIn(b =>
            {
                brunswick = AddSlot(b, 109, tomorrow.AddHours(9));
                gertrude = AddSlot(b, 110, tomorrow.AddHours(11));
            }, suburb: "Fitzroy");
            app.Do("tap [Inspections]");
            GoToDay(app, tomorrow);
            // The divider line with the count of other times opens the organise flow.
            app.Do($"tap {Line(app, "more inspection time")}");
            Assert.Contains("== OrganiseSelectTimesPage", app.Screen);
            // exact requires the text after the line number to be just the tap and the time, so
            // longer lines that only contain it are skipped.
            app.Do($"tap {Line(app, "[tap] " + Time(brunswick.StartUTC), exact: true)}");
            app.Do($"tap {Line(app, "[tap] " + Time(gertrude.StartUTC), exact: true)}");
            app.Do("tap [[button] Next]");
            Assert.Contains("== OrganiseConfirmTimesPage", app.Screen);
            Assert.Equal(2, Regex.Matches(app.Screen, "Pending confirmation").Count);
            app.Do("tap [Confirm Inspections]");
            // Both agent questions are answered with their first option.
            var pickers = Lines(app, "[picker]  (");
            app.Do($"pick {pickers[0]} 0");
            app.Do($"pick {pickers[1]} 0");
            app.Do("tap [[button] Book inspection time]");
            app.Do("answer No");

            Assert.Contains("== InspectionListPage", app.Screen);
            Assert.Equal(2, Regex.Matches(app.Screen, @"\| Booked \|").Count);
            // Each property's booking must sit on the slot chosen for it.
            Assert.Equal((brunswick.ID, gertrude.ID), (Inspection(app, 109).SlotID, Inspection(app, 110).SlotID));
            var st = ApiServer.StateOf(app.Api);
            // Exactly two prequalification answers must be stored after the confirmation.
            lock (st.Gate) Assert.Equal(2, st.PrequalAnswers.Count);
        }

        [Fact]
        public void A_booking_goes_into_the_phone_calendar_and_its_cancel_takes_it_out_after_a_restart()
        {
            // This session is kept without a using block; a new AppSession built from it below
            // acts as the restart.
            var first = SignedIn();
            var slot = Slot(first, 101, 0);
            first.Do($"tap {Line(first, "[tap] Book Inspection", after: Crown)}");
            first.Do("tap [Book inspection time]");
            Assert.Contains("Add To Calendar", first.Screen);
            var added = first.Do("answer Yes");
            // The calendar entry's start is the slot's local time, formatted as year-month-day and
            // 24-hour time.
            Assert.Contains($">> calendar add Inspection of {Crown} {Local(slot.StartUTC):yyyy-MM-dd HH:mm}", added);

            using var app = new AppSession(first);
            app.Do("tap [Inspections]");
            GoToDay(app, slot.StartUTC);
            app.Do($"tap {Line(app, "[action] Cancel", after: Crown)}");
            // The cancel after the restart must still find and delete the calendar entry.
            Assert.Contains($">> calendar delete Inspection of {Crown}", app.Do("answer Yes"));
            Assert.Null(Inspection(app, 101));
        }

        [Fact]
        public void Enquiries_are_listed_from_a_property_link_searched_and_filtered()
        {
            using var app = SignedIn(b =>
            {
                // One booked and one not-suitable enquiry give one registered and one unregistered
                // row.
                Book(b, 101, Slots(b.State, 101)[0].StartUTC);
                Submit(b, new BookingRequest { RequestType = RequestType.NotSuitable, PropertyID = 102, Message = "Weekends" });
            });
            // Opening a property by link and going back lands on the enquiries list.
            app.Do("link https://www.torrelor.example/property?id=101");
            Assert.Contains("== PropertyPage", app.Screen);
            app.Do("tap [Back]");
            Assert.Contains("== InspectionListEnquiriesPage", app.Screen);
            Assert.Contains($"[row] Registered |", app.Screen);
            Assert.Contains("[row] Unregistered |", app.Screen);

            // The search matches on address text, so only property 102's row stays.
            app.Do("type [Search address] Bourke");
            Assert.DoesNotContain(Crown, app.Screen);
            Assert.Contains("12 Bourke Street", app.Screen);
            // Typing nothing clears the search before the filter is tried.
            app.Do("type [Search address] ");
            app.Do("tap [[tap] Filter]");
            // After the filter option is tapped, the screen is expected to show property 102's row
            // but not the Crown row.
            app.Do("tap [I have booked a future inspection time]");
            app.Do("tap [Done]");
            Assert.DoesNotContain(Crown, app.Screen);
            Assert.Contains("12 Bourke Street", app.Screen);
        }

        [Fact]
        public void Unsubscribing_from_an_enquiry_cancels_its_booking_and_frees_the_time()
        {
            using var app = SignedIn(b =>
            {
                Book(b, 101, Slots(b.State, 101)[0].StartUTC);
                Book(b, 102, Slots(b.State, 102)[0].StartUTC);
            });
            app.Do("link https://www.torrelor.example/property?id=101");
            app.Do("tap [Back]");
            // Remove on the Crown row unsubscribes from the enquiry and drops its booking.
            app.Do($"tap {Line(app, "[action] Remove", after: Crown)}");
            Assert.DoesNotContain(Crown, app.Screen);
            Assert.Equal(2, Enquiry(app, 101).ActiveState);     // unsubscribed
            Assert.Null(Inspection(app, 101));

            app.Do("link https://www.torrelor.example/property?id=102");
            // The first tap opens the unsubscribe step and the second confirms it.
            app.Do("tap [[tap] Unsubscribe from this property]");
            app.Do("tap [[button] Unsubscribe from this property]");
            Assert.Contains("You have unsubscribed", app.Screen);
            Assert.Null(Inspection(app, 102));
            var st = ApiServer.StateOf(app.Api);
            // One unsubscribe activity item is expected for each of the two paths used above.
            lock (st.Gate) Assert.Equal(2, st.ActivityItems.Count(a => a.ActivityType == (int)PropertyActivityItemType.EnquiryUnsubscribed));
        }

        [Fact]
        public void The_entry_pass_shows_todays_next_inspection_and_a_qr_code_of_the_renter()
        {
            // Forty minutes ahead keeps the booking in the future; if that crosses UTC midnight
            // the start falls back to two minutes ahead so it stays on today's UTC date, e.g. at
            // 23:50 UTC the start becomes 23:52 instead of 00:30.
            var start = DateTime.UtcNow.AddMinutes(40);
            if (start.Date != DateTime.UtcNow.Date) start = DateTime.UtcNow.AddMinutes(2);
            using var app = SignedIn(b => Book(b, 101, AddSlot(b, 101, start).StartUTC));
            app.Do("tap [Inspections]");
            app.Do("tap [qr_button.png]");
            Assert.Contains("== EntryPassPage", app.Screen);
            var user = User(app);
            // The QR payload is JSON of the first user's id, names, email and mobile; the braces
            // are doubled because the string is interpolated.
            Assert.Contains($"(image QR_CODE {{\"userID\":\"{user.UserID}\",\"firstName\":\"Ada\",\"lastName\":\"Lovelace\",\"email\":\"ada@example.com\",\"mobile\":\"{user.Mobile}\"}})", app.Screen);
            Assert.Contains(Crown, app.Screen);
            Assert.Contains(Time(start), app.Screen);
        }

        [Fact]
        public void The_summary_lists_upcoming_bookings_in_time_order_without_cancelled_ones()
        {
            using var app = SignedIn(b =>
            {
                // Property 101 books its second slot so the expected order is not just slot order
                // per property.
                Book(b, 101, Slots(b.State, 101)[1].StartUTC);
                Book(b, 102, Slots(b.State, 102)[0].StartUTC);
                Book(b, 104, Slots(b.State, 104)[0].StartUTC);
                // The register's InspectionID is needed to cancel that same booking, which must
                // then be left out of the summary.
                var id = Submit(b, new BookingRequest { RequestType = RequestType.Register, PropertyID = 105, InspectionDateTimeUTC = Slots(b.State, 105)[0].StartUTC }).InspectionID;
                Submit(b, new BookingRequest { RequestType = RequestType.Cancel, PropertyID = 105, InspectionID = id });
            });
            app.Do("tap [menu_icon.png]");
            app.Do("tap [Inspection summary]");
            // The expected order sorts the three live bookings by start and maps each property to
            // the street word its row contains.
            var order = new[] { (101, Slot(app, 101, 1)), (102, Slot(app, 102, 0)), (104, Slot(app, 104, 0)) }.OrderBy(x => x.Item2.StartUTC)
                .Select(x => x.Item1 == 101 ? "Crown" : x.Item1 == 102 ? "Bourke" : "Albion").ToList();
            // A fourth street word is also captured, so any extra row makes the lists unequal.
            var rows = Regex.Matches(app.Screen, @"\[row\] .*?(Crown|Bourke|Albion|Wilson)").Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(order, rows);
        }

        [Fact]
        public void The_agent_is_called_or_messaged_from_the_property_page()
        {
            using var app = SignedIn();
            app.Do($"tap {Line(app, "[tap] (heart_outline.png) | (hide_icon.png) | Updated | $750")}");
            Assert.Contains(">> dial 02 9000 1000", app.Do("tap [Call agent]"));
            app.Do("tap [Message agent]");
            Assert.Contains("== ContactAgentPage", app.Screen);
            Assert.Contains("Harbour City Property", app.Screen);
        }

        // ------------------------------------------------------------ rules

        [Fact]
        public void Booking_answers_say_why_a_request_was_not_taken()
        {
            using var app = SignedIn();
            // The first user's back-end handle posts requests directly, bypassing the app screens.
            var b = BackendOf(app);
            var first = Slot(app, 101, 0);
            var other = Second(app);

            // The email is broken under the lock so the next request is rejected for it alone.
            lock (b.State.Gate) b.User.Email = "ada-at-example";
            Assert.Equal(ResponseStatus.InvalidEmail, Register(b, 101, first).Status);
            // A last name of only a space is rejected like an empty one.
            lock (b.State.Gate) (b.User.Email, b.User.LastName) = ("ada@example.com", " ");
            Assert.Equal(ResponseStatus.InvalidFirstLastName, Register(b, 101, first).Status);
            lock (b.State.Gate) b.User.LastName = "Lovelace";

            var ok = Register(b, 101, first);
            // Status, numeric inspection status and returned start are checked together in one
            // tuple.
            Assert.Equal((ResponseStatus.Ok, 430, first.StartUTC), (ok.Status, (int)ok.InspectionStatus, ok.InspectionDateTimeUTC));
            Assert.Equal(ResponseStatus.AlreadyRegistered, Register(b, 101, Slot(app, 101, 1)).Status);
            Assert.Equal(ResponseStatus.TimeNoLongerAvailable, Register(other, 101, first).Status);   // its one place is taken
            // The second user's available days no longer offer the taken slot.
            Assert.DoesNotContain(Submit(other, new BookingRequest { RequestType = RequestType.AdviseWhenTimes, PropertyID = 101 }).AvailableDays,
                d => d.AvailableTimes.Any(t => t.InspectionID == first.ID));
            // A cancel naming another user's inspection id is refused.
            Assert.Equal(ResponseStatus.InvalidEnquiryID, Submit(other, new BookingRequest { RequestType = RequestType.Cancel, PropertyID = 101, InspectionID = ok.InspectionID }).Status);
            // Property 102 already has times, so asking to be told of times answers that some are
            // available now.
            Assert.Equal(ResponseStatus.TimesNowAvailable, Submit(b, new BookingRequest { RequestType = RequestType.AdviseWhenTimes, PropertyID = 102 }).Status);
            Assert.Equal(ResponseStatus.PropertyNotListed, Register(b, 999, first).Status);
            // A request type outside the enum is refused as invalid data.
            Assert.Equal(ResponseStatus.InvalidRequestData, Submit(b, new BookingRequest { RequestType = (RequestType)99, PropertyID = 102 }).Status);
        }

        [Fact]
        public void A_change_moves_the_booking_and_a_cancel_frees_its_place()
        {
            using var app = SignedIn();
            var b = BackendOf(app);
            var other = Second(app);
            var (first, second) = (Slot(app, 101, 0), Slot(app, 101, 1));
            var booked = Register(b, 101, first);

            // Change names the current inspection and the new start.
            var moved = Submit(b, new BookingRequest { RequestType = RequestType.Change, PropertyID = 101, InspectionID = booked.InspectionID, InspectionDateTimeUTC = second.StartUTC });
            Assert.Equal((ResponseStatus.Ok, 440, second.StartUTC), (moved.Status, (int)moved.InspectionStatus, moved.InspectionDateTimeUTC));
            // The change creates a new inspection id but keeps the same enquiry.
            Assert.NotEqual(booked.InspectionID, moved.InspectionID);
            Assert.Equal(booked.EnquiryID, moved.EnquiryID);
            Assert.Equal(ResponseStatus.Ok, Register(other, 101, first).Status);              // the old time is free again
            // The replaced inspection id can no longer be cancelled.
            Assert.Equal(ResponseStatus.InvalidEnquiryID, Submit(b, new BookingRequest { RequestType = RequestType.Cancel, PropertyID = 101, InspectionID = booked.InspectionID }).Status);

            var cancelled = Submit(b, new BookingRequest { RequestType = RequestType.Cancel, PropertyID = 101, InspectionID = moved.InspectionID });
            // A cancel answers with inspection id 0 and lists the times now open, including the
            // freed one.
            Assert.Equal((ResponseStatus.Ok, 0, 1010), (cancelled.Status, cancelled.InspectionID, (int)cancelled.InspectionStatus));
            Assert.Contains(cancelled.AvailableDays, d => d.AvailableTimes.Any(t => t.InspectionID == second.ID));
            var again = Register(b, 101, second);
            Assert.Equal((ResponseStatus.Ok, booked.EnquiryID), (again.Status, again.EnquiryID));   // the same enquiry books again
        }

        [Fact]
        public void A_time_taken_meanwhile_is_offered_again_and_times_added_meanwhile_are_booked()
        {
            using var app = SignedIn();
            var other = Second(app);
            var first = Slot(app, 101, 0);
            app.Do($"tap {Line(app, "[tap] Book Inspection", after: Crown)}");
            // The second user takes the first slot while the picker is open, so the app's request
            // fails.
            Register(other, 101, first);
            app.Do("tap [Book inspection time]");
            Assert.Contains("The time you selected is no longer available, press OK to select a new time.", app.Screen);
            app.Do("tap [[tap] OK]");
            // Booking again takes the next offered time, slot index 1.
            app.Do("tap [Book inspection time]");
            app.Do("answer No");
            Assert.Equal(Slot(app, 101, 1).ID, Inspection(app, 101).SlotID);
            app.Do("answer Cancel");
            app.Do("answer OK");

            app.Do($"tap {Line(app, "[tap] Request Inspection", after: Riley)}");
            // A slot is added to property 103 after the request page opens, so the request answers
            // that times are now available.
            var added = AddSlot(BackendOf(app), 103, DateTime.UtcNow.AddDays(2));
            app.Do("type [editor] Any time");
            app.Do("tap [Request times]");
            Assert.Contains("There are now times available to inspect this property", app.Screen);
            app.Do("tap [[tap] OK]");
            app.Do("tap [Book inspection time]");
            // The null-conditional makes a missing booking fail the equality instead of throwing.
            Assert.Equal(added.ID, Inspection(app, 103)?.SlotID);
        }

        [Fact]
        public void Inspection_statuses_fall_into_their_groups()
        {
            Assert.True(TorreLor.InspectionStatus.NewEnquiry.IsEnquired());
            Assert.True(TorreLor.InspectionStatus.TimesAdvised.IsInvited());
            Assert.False(TorreLor.InspectionStatus.CancelledInterested.IsInvited());
            Assert.All(new[] { TorreLor.InspectionStatus.ConfirmedWeb, TorreLor.InspectionStatus.Registered, TorreLor.InspectionStatus.RemindedSMSReply, TorreLor.InspectionStatus.ChangedProspect },
                x => Assert.True(x.IsBooked()));
            Assert.True(TorreLor.InspectionStatus.InspectedProperty.IsAttended());
            Assert.False(TorreLor.InspectionStatus.InspectionNoShow.IsAttended());
            Assert.True(TorreLor.InspectionStatus.InspectionNoShow.IsMissed());
            var cancelled = TorreLor.InspectionStatus.CancelledProspect;
            // The cancelled status belongs to none of the five groups.
            Assert.False(cancelled.IsEnquired() || cancelled.IsInvited() || cancelled.IsBooked() || cancelled.IsAttended() || cancelled.IsMissed());

            // A throwaway EnquiryModel is built just to read its ShortInspectionStatus.
            string Short(TorreLor.InspectionStatus s, DateTime registered) =>
                new TorreLor.Model.EnquiryModel { InspectionStatusID = s, RegisteredTimeUTC = registered }.ShortInspectionStatus;
            // Epoch stands for no registered time; a registered time in the future reads as
            // Registered and one in the past as Inspected.
            Assert.Equal("Waiting", Short(TorreLor.InspectionStatus.NewEnquiry, TorreLor.Model.Globals.Epoch));
            Assert.Equal("Unregistered", Short(TorreLor.InspectionStatus.TimesNotSuitable, TorreLor.Model.Globals.Epoch));
            Assert.Equal("Registered", Short(TorreLor.InspectionStatus.Registered, DateTime.UtcNow.AddDays(1)));
            Assert.Equal("Inspected", Short(TorreLor.InspectionStatus.Registered, DateTime.UtcNow.AddDays(-1)));
            Assert.Equal("Cancelled", Short(cancelled, DateTime.UtcNow.AddDays(1)));
        }

        // ------------------------------------------------------------ helpers

        /// <summary>The back end of a session before the app restarts: its state, the new user and the address.</summary>
        sealed record Backend(State State, UserModel User, string Url);

        /// <summary>A new user, named (unless not), with preferences for one suburb; setUp runs on the back end before the app restarts.</summary>
        static AppSession SignedIn(Action<Backend> setUp = null, bool named = true, string suburb = "Surry Hills")
        {
            var first = new AppSession();
            first.SignIn();
            var s = ApiServer.StateOf(first.Api);
            UserModel user;
            lock (s.Gate)
            {
                // The user SignIn just created is the last in the list; its zone is set to the
                // machine zone, the same zone Local and Time convert into.
                user = s.Users.Last();
                user.TimeZone = TimeZoneInfo.Local.Id;
                if (named) (user.FirstName, user.LastName, user.Email) = ("Ada", "Lovelace", "ada@example.com");
            }
            // setUp runs before WithCompletedPreferences, so the app loads whatever it adds.
            setUp?.Invoke(new Backend(s, user, ApiServer.BaseUrl(first.Api)));
            return first.WithCompletedPreferences(suburb);
        }

        static List<InspectionSlot> Slots(State s, int propertyId)
        {
            // The copy is sorted by start under the lock, so index n is the nth earliest slot and
            // callers get a snapshot.
            lock (s.Gate) return s.Property(propertyId).Slots.OrderBy(x => x.StartUTC).ToList();
        }

        /// <summary>
        /// Each call reads afresh, so slots added or taken later are reflected.
        /// </summary>
        static InspectionSlot Slot(AppSession app, int propertyId, int n) => Slots(ApiServer.StateOf(app.Api), propertyId)[n];

        static InspectionSlot AddSlot(Backend b, int propertyId, DateTime startUtc)
        {
            lock (b.State.Gate)
            {
                // The new slot takes its id from the state's NextId with the slot key.
                var slot = new InspectionSlot { ID = b.State.NextId("slot"), PropertyID = propertyId, StaffID = 11, StartUTC = startUtc, Duration = 15 };
                b.State.Property(propertyId).Slots.Add(slot);
                return slot;
            }
        }

        /// <summary>Sends a booking request as the booking popup would (POST api/Booking).</summary>
        static BookingResponse Submit(Backend b, BookingRequest request)
        {
            // The Token header carries the user's token; .Result blocks on each async call, and
            // the body is read as a BookingResponse without checking the HTTP status code.
            using var http = new HttpClient { BaseAddress = new Uri(b.Url) };
            http.DefaultRequestHeaders.Add("Token", b.User.Token.ToString());
            var res = http.PostAsJsonAsync("api/Booking", request, Json.Options).Result;
            return res.Content.ReadFromJsonAsync<BookingResponse>(Json.Options).Result;
        }

        /// <summary>
        /// Book asserts Ok so a setup booking that fails stops the test at once.
        /// </summary>
        static void Book(Backend b, int propertyId, DateTime startUtc) =>
            Assert.Equal(ResponseStatus.Ok, Submit(b, new BookingRequest { RequestType = RequestType.Register, PropertyID = propertyId, InspectionDateTimeUTC = startUtc }).Status);

        static Backend BackendOf(AppSession app)
        {
            var s = ApiServer.StateOf(app.Api);
            // Takes the first user in the state, the same one that Inspection, Enquiry and User
            // read.
            lock (s.Gate) return new Backend(s, s.Users.First(), ApiServer.BaseUrl(app.Api));
        }

        /// <summary>Another named user on the same back end.</summary>
        static Backend Second(AppSession app)
        {
            var s = ApiServer.StateOf(app.Api);
            lock (s.Gate)
            {
                // The second user is created and named under the lock before any request is made
                // with it.
                var user = s.CreateUser("61412000999");
                (user.FirstName, user.LastName, user.Email, user.TimeZone) = ("Grace", "Hopper", "grace@example.com", TimeZoneInfo.Local.Id);
                return new Backend(s, user, ApiServer.BaseUrl(app.Api));
            }
        }

        /// <summary>
        /// Unlike Book, Register returns the response unchecked so rule tests can assert failure
        /// statuses.
        /// </summary>
        static BookingResponse Register(Backend b, int propertyId, InspectionSlot slot) =>
            Submit(b, new BookingRequest { RequestType = RequestType.Register, PropertyID = propertyId, InspectionDateTimeUTC = slot.StartUTC });

        static UserModel User(AppSession app)
        {
            var s = ApiServer.StateOf(app.Api);
            lock (s.Gate) return s.Users.First();
        }

        /// <summary>The user's booking on a property that is not cancelled, or null.</summary>
        static InspectionRecord Inspection(AppSession app, int propertyId)
        {
            var s = ApiServer.StateOf(app.Api);
            // LastOrDefault returns the newest matching record, so after a change the new
            // inspection is found.
            lock (s.Gate) return s.Inspections.LastOrDefault(i => i.UserID == s.Users[0].UserID && i.PropertyID == propertyId && i.Status < 1000);
        }

        static EnquiryRecord Enquiry(AppSession app, int propertyId)
        {
            var s = ApiServer.StateOf(app.Api);
            // Last throws when the user has no enquiry on the property.
            lock (s.Gate) return s.Enquiries.Last(e => e.UserID == s.Users[0].UserID && e.PropertyID == propertyId);
        }

        /// <summary>
        /// Messages are joined with newlines so tests can search them as one string.
        /// </summary>
        static string Log(AppSession app) => string.Join("\n", ApiServer.StateOf(app.Api).Messages);

        /// <summary>
        /// SpecifyKind marks the value as UTC so ConvertTimeFromUtc accepts it whatever kind it was
        /// stored with.
        /// </summary>
        static DateTime Local(DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZoneInfo.Local);
        /// <summary>
        /// For example 14:05 local becomes "2:05 PM".
        /// </summary>
        static string Time(DateTime utc) => Local(utc).ToString("h:mm tt", Inv);

        /// <summary>Opens a day in the inspection list's week calendar: next week first when it lies there.</summary>
        static void GoToDay(AppSession app, DateTime utc)
        {
            var day = Local(utc).Date;
            var today = DateTime.Now.Date;
            // Weeks are counted from the Sunday starting this week; e.g. on a Wednesday (DayOfWeek
            // 3) a day five days ahead gives 8 days from that Sunday, 8 / 7 = 1 tap on >, while
            // Friday of this week gives 5 / 7 = 0.
            for (var weeks = ((day - today.AddDays(-(int)today.DayOfWeek)).Days) / 7; weeks > 0; weeks--) app.Do("tap [[tap] >]");
            // exact keeps a day number such as 1 from matching 10 or 21.
            app.Do($"tap {Line(app, "[tap] " + day.Day, exact: true)}");
        }

        /// <summary>The number of the first screen line with this text (the whole text when exact), after a line holding after.</summary>
        static int Line(AppSession app, string text, string after = null, bool exact = false)
        {
            var found = Lines(app, text, after, exact);
            // The failure message includes the whole screen so the missing text can be seen.
            Assert.True(found.Count > 0, $"no '{text}' on\n{app.Screen}");
            return found[0];
        }

        static List<int> Lines(AppSession app, string text, string after = null, bool exact = false)
        {
            var found = new List<int>();
            // With no after text matching starts at once; otherwise every line up to and including
            // the first one holding it is skipped.
            var seen = after == null;
            foreach (var line in app.Screen.Split('\n'))
            {
                // Only lines that start with a number followed by a bracketed item count; for
                // example "  12 [tap] Confirm" gives number 12 and text "[tap] Confirm". The
                // trailing carriage return is trimmed first.
                var m = Regex.Match(line.TrimEnd('\r'), @"^\s*(\d+) (\[.*)$");
                if (!seen) { seen = line.Contains(after); continue; }
                if (m.Success && (exact ? m.Groups[2].Value == text : m.Groups[2].Value.Contains(text))) found.Add(int.Parse(m.Groups[1].Value));
            }
            return found;
        }
    }
}
