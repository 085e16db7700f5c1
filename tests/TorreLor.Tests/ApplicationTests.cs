/*
 * Exercises rental applications and the My Activity screens: each test signs a user in, restarts
 * the app on the property list, and may first seed the back end through Locked, which runs a
 * lambda on the server's State under its lock. The helpers SignedIn, Line and AddActivity build
 * that set-up and read single rows back from the screen text. Rows are often reached by number:
 * Host.NumberOf gives the number of a row's line, and adding one, two or three reaches the buttons
 * listed right after it.
 */
using TorreLor.Api;
using Xunit;

namespace TorreLor.Tests
{
    using ApplicationExternalStatus = TorreLor.Api.ApplicationExternalStatus;
    using PropertyActivityItemType = TorreLor.Api.PropertyActivityItemType;

    /// <summary>
    /// Rental applications and My Activity. The seeded applicant (0411 222 333) takes five applications made at the
    /// agents' with that mobile: Brunswick St received, King St processing, Crown St approved (current), Napier St
    /// paid and Enmore Rd declined 12 days ago (inactive).
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ApplicationTests
    {
        const string Applicant = "0411 222 333";

        /// <summary>A user signed in with completed preferences, the app restarted on the property list.</summary>
        static AppSession SignedIn(string mobile = "0412 345 678")
        {
            // The first session hands its back end and data folder on to the restarted one;
            // callers dispose only the returned session, whose Dispose stops that shared back end.
            var first = new AppSession();
            first.SignIn(mobile);
            return first.WithCompletedPreferences();
        }

        /// <summary>
        /// Returns the first screen line containing the text; First throws when no line does, which
        /// fails the test.
        /// </summary>
        static string Line(string screen, string text) => screen.Split('\n').First(l => l.Contains(text));

        /// <summary>
        /// Adds one activity item for the single signed-in user, dated now minus hoursAgo; an
        /// eventInHours of 0 puts Epoch.Value in EventDate, otherwise the event falls that many
        /// hours from now. For example hoursAgo 5 with eventInHours 48 gives an item five hours old
        /// for an event two days ahead.
        /// </summary>
        static void AddActivity(AppSession app, int propertyId, PropertyActivityItemType type, double hoursAgo, int statusId = 0, double eventInHours = 0) =>
            app.Locked(s => Activity.Add(s, s.Users.Single().UserID, propertyId, type, DateTime.UtcNow.AddHours(-hoursAgo),
                new { StatusID = statusId, StatusName = type.ToString(), EventDate = eventInHours == 0 ? Epoch.Value : DateTime.UtcNow.AddHours(eventInHours) }));

        [Fact]
        public void The_applicant_sees_their_current_applications_with_status_and_count()
        {
            using var app = SignedIn(Applicant);
            app.Do("tap [Applications]");
            // The count covers all five applications, though only the current ones are listed.
            Assert.Contains("Applications: 5", app.Screen);
            Assert.Contains("4/210 King Street, Newtown | Processing | Applied on", app.Screen);
            Assert.Contains("3/45 Crown Street, Surry Hills | Approved", app.Screen);
            Assert.DoesNotContain("Napier Street", app.Screen);   // paid and declined ones are inactive: hidden at first
            Assert.DoesNotContain("Open 2Apply", app.Screen);
        }

        [Fact]
        public void The_2Apply_banner_shows_only_while_the_rating_is_nought_and_there_are_no_applications()
        {
            using var app = SignedIn();
            app.Locked(s => s.Users.Single().AppEnabled = true);
            // The user has no applications yet, so the list the link opens is empty and shows the
            // banner.
            app.Do("link https://www.torrelor.example/application?id=104");   // the deep link opens the list too
            Assert.Contains("You have not submitted any applications yet.", app.Screen);
            app.Do("tap [Open 2Apply]");
            Assert.Contains(">> browser https://apply.example/au", app.Screen);

            app.Locked(s => s.Users.Single().FirstName = "Jo");   // a name on the profile: rating 2 of 10
            // Going to search and back reloads the list, so the changed profile is read again.
            app.Do("tap [search_icon.png]");
            app.Do("tap [Applications]");
            Assert.DoesNotContain("Open 2Apply", app.Screen);
        }

        [Fact]
        public void Searching_by_address_and_the_filter_flags_narrow_the_list()
        {
            using var app = SignedIn(Applicant);
            app.Do("tap [Applications]");
            app.Do("type [search] king");
            Assert.Contains("King Street", app.Screen);
            Assert.DoesNotContain("Brunswick Street", app.Screen);
            // An empty search text clears the filter before the flags are tried.
            app.Do("type [search] ");

            app.Do("tap [filter_icon]");
            // Each tap toggles one flag: Inactive goes on and Processing off, which keeps the
            // received, paid and declined rows and hides King St (processing) and Crown St
            // (approved).
            app.Do("tap [Inactive]");
            app.Do("tap [Processing]");   // approved ones are in the processing group too
            app.Do("tap [Done]");
            Assert.Contains("== ApplicationListPage", app.Screen);
            Assert.Contains("7 Napier Street, Fitzroy | Accepted", app.Screen);
            Assert.Contains("2/33 Enmore Road, Newtown | Declined", app.Screen);
            Assert.Contains("Brunswick Street", app.Screen);
            Assert.DoesNotContain("King Street", app.Screen);
            Assert.DoesNotContain("Crown Street", app.Screen);

            app.Do("tap [filter_icon]");
            // Processing goes back on and Updated is turned on, after which Brunswick St stays
            // listed while King St and Napier St drop out.
            app.Do("tap [Processing]");
            app.Do("tap [Updated]");      // applications whose status moved on since they were made
            app.Do("tap [Done]");
            Assert.Contains("Brunswick Street", app.Screen);
            Assert.DoesNotContain("King Street", app.Screen);
            Assert.DoesNotContain("Napier Street", app.Screen);
        }

        [Fact]
        public void Opening_an_application_shows_its_details_and_withdrawing_it_there_updates_the_back_end()
        {
            using var app = SignedIn(Applicant);
            app.Do("tap [Applications]");
            app.Do("tap [King Street]");
            Assert.Contains("== ApplicationPage \"4/210 King Street, Newtown\"", app.Screen);
            Assert.Contains("Applied on", app.Screen);
            Assert.Contains("Applicant List", app.Screen);
            Assert.Contains("Sam Taylor", app.Screen);

            app.Do("tap [Withdraw]");
            app.Do("answer Yes");
            Assert.Contains("== ApplicationListPage", app.Screen);
            Assert.DoesNotContain("King Street", app.Screen);
            // King Street is property 106 in the seed, and its back-end status must now be
            // Withdrawn.
            Assert.Equal((int)ApplicationExternalStatus.Withdrawn, app.Locked(s => s.Applications.Single(a => a.PropertyID == 106).Status));
        }

        [Fact]
        public void Only_current_or_approved_applications_can_be_withdrawn_from_the_list()
        {
            using var app = SignedIn(Applicant);
            app.Do("tap [Applications]");
            app.Do("tap [filter_icon]");
            app.Do("tap [Inactive]");
            app.Do("tap [Done]");
            // The command is built by hand as "tap n", so Do's bracket lookup does not apply and
            // the number goes through as it is.
            app.Do($"tap {app.Host.NumberOf("Napier Street") + 1}");   // its swipe item
            Assert.Contains("You cannot withdraw a paid application", app.Screen);
            app.Do("answer OK");
            app.Do($"tap {app.Host.NumberOf("Enmore Road") + 1}");
            Assert.Contains("You cannot withdraw an unsuccessful application", app.Screen);
            app.Do("answer OK");

            app.Do($"tap {app.Host.NumberOf("Brunswick Street") + 1}");
            app.Do("answer Yes");
            // A received application can be withdrawn from the list: its row now reads Withdrawn,
            // while the paid one is unchanged.
            Assert.Contains("5/120 Brunswick Street, Fitzroy | Withdrawn", app.Screen);
            Assert.Contains("7 Napier Street, Fitzroy | Accepted", app.Screen);
        }

        [Fact]
        public void Starting_an_application_needs_an_inspection_and_sends_the_form_once()
        {
            using var app = SignedIn();
            app.Locked(s =>
            {
                var user = s.Users.Single().UserID;
                // A new slot for property 104 that started yesterday, so its inspection is already
                // past.
                var slot = new InspectionSlot { ID = s.NextId("slot", 5001), PropertyID = 104, StartUTC = DateTime.UtcNow.AddDays(-1), Duration = 15 };
                s.Property(104).Slots.Add(slot);
                // Property 109 uses its existing first slot; each property gets an enquiry and an
                // inspection that point at each other.
                foreach (var (pid, slotId) in new[] { (104, slot.ID), (109, s.Property(109).Slots[0].ID) })
                {
                    var e = new EnquiryRecord { ID = s.NextId("enquiry", 3001), UserID = user, PropertyID = pid, InspectionStatusID = 430, EnquiryDateUTC = DateTime.UtcNow.AddDays(-3) };
                    var i = new InspectionRecord { ID = s.NextId("inspection", 4001), UserID = user, PropertyID = pid, SlotID = slotId, EnquiryID = e.ID, Status = 430 };
                    // The enquiry's ID is taken first so the inspection can refer to it, and only
                    // then is the inspection's ID written back onto the enquiry.
                    e.InspectionID = i.ID;
                    s.Enquiries.Add(e);
                    s.Inspections.Add(i);
                }
                // A lambda that returns a value cannot be an Action, so this picks the Func
                // overload of Locked.
                return 0;
            });
            app.Do("tap [Applications]");
            app.Do("tap [plus_button_icon]");
            // The list of properties that can be applied for loads in the background, so wait lets
            // it arrive.
            app.Do("wait");
            app.Do("tap [Brunswick Street]");   // booked, still to come
            Assert.Contains("Inspection Required", app.Screen);
            app.Do("answer OK");

            app.Do("tap [Albion Street]");      // inspected yesterday
            Assert.Contains("Success!", app.Screen);
            // Single requires exactly one application on the back end, for property 104 with
            // status Received.
            var made = app.Locked(s => s.Applications.Single());
            Assert.Equal((104, (int)ApplicationExternalStatus.Received), (made.PropertyID, made.Status));
            app.Do("tap [OK]");
            // Tapping the same property again after success must not send a second form.
            app.Do("tap [Albion Street]");
            Assert.Contains("Form Unavailable!", app.Screen);
        }

        [Fact]
        public void Viewing_an_application_opens_its_pdf_from_the_back_end()
        {
            using var app = SignedIn(Applicant);
            app.Do("tap [Applications]");
            // Two past the row's number is its View Application button.
            app.Do($"tap {app.Host.NumberOf("King Street") + 2}");   // its View Application button
            // The screen reports the opened file's path; the file is read as text to check the PDF
            // header and the property line.
            var opened = System.Text.RegularExpressions.Regex.Match(app.Screen, @">> document opened (\S+Application\.pdf)");
            Assert.True(opened.Success, app.Screen);
            var pdf = File.ReadAllText(opened.Groups[1].Value);
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Property: 4/210 King Street, Newtown", pdf);
        }

        [Fact]
        public void My_activity_shows_one_row_per_property_and_load_more_reaches_further_back()
        {
            using var app = SignedIn(Applicant);
            app.Do("tap [Activity]");
            app.Do("wait");
            // Each row joins status, age, move-in, rent and address; Enmore Rd, declined 12 days
            // ago, is outside what is first loaded.
            Assert.Contains("Processing | 2d | Move in: Available now | $560 pw | 4/210 King Street, Newtown", app.Screen);
            Assert.Contains("Accepted | 4d", app.Screen);
            Assert.DoesNotContain("Enmore Road", app.Screen);   // 12 days ago

            app.Do("tap [Load more]");
            Assert.Contains("Declined | 12d | Move in: Available now | $720 pw | 2/33 Enmore Road", app.Screen);
            // None of the applicant's seeded items are shortlistings, so the tab shows its empty
            // message.
            app.Do("tap [Shortlisted]");
            Assert.Contains("No matching activity items.", app.Screen);
        }

        [Fact]
        public void The_activity_tabs_follow_each_propertys_latest_event()
        {
            using var app = SignedIn();
            AddActivity(app, 101, PropertyActivityItemType.ROLEvent, 5, statusId: 425);                    // requested
            AddActivity(app, 102, PropertyActivityItemType.ROLEvent, 5, statusId: 430, eventInHours: 48);  // booked
            AddActivity(app, 103, PropertyActivityItemType.ROLEvent, 5, statusId: 436, eventInHours: -3);  // inspected
            AddActivity(app, 104, PropertyActivityItemType.ROLEvent, 5, statusId: 1010);                   // cancelled
            AddActivity(app, 105, PropertyActivityItemType.PendingRating, 5);                              // inspected
            AddActivity(app, 106, PropertyActivityItemType.ROLEvent, 6, statusId: 430, eventInHours: 48);
            AddActivity(app, 106, PropertyActivityItemType.PropertyRemoved, 1);                            // cancelled, not booked
            AddActivity(app, 107, PropertyActivityItemType.Shortlisted, 2);
            AddActivity(app, 108, PropertyActivityItemType.Shortlisted, 2);                                // no longer liked
            app.Locked(s =>
            {
                // Only 107 is marked liked, so 108's shortlisting drops out of every tab and
                // Enmore is missing even from All.
                s.PropertyState(s.Users.Single().UserID, 107, create: true).LikeState = LikeState.Liked;
                // Marks 101's first item viewed; the assignment's value is returned so the lambda
                // is a Func.
                return s.ActivityItems.First(r => r.PropertyID == 101).Viewed = true;
            });
            app.Do("tap [Activity]");
            app.Do("wait");

            // Taps a tab and lists, in the fixed order of the array, the street names that appear
            // followed by a space, so the result does not depend on row order on screen.
            string Tab(string tab)
            {
                var screen = app.Do($"tap [{tab}]");
                return string.Join(",", new[] { "Crown", "Bourke", "Riley", "Albion", "Wilson", "King", "Australia", "Enmore" }.Where(street => screen.Contains(street + " ")));
            }
            Assert.Equal("Crown,Bourke,Riley,Albion,Wilson,King,Australia", Tab("All"));
            Assert.Equal("Crown", Tab("Requested"));
            Assert.Equal("Bourke", Tab("Booked"));
            Assert.Equal("Riley,Wilson", Tab("Inspected"));
            // King was booked six hours ago but has a later PropertyRemoved item, so its latest
            // event puts it under Cancelled rather than Booked.
            Assert.Equal("Albion,King", Tab("Cancelled"));
            Assert.Equal("Australia", Tab("Shortlisted"));
            // Crown is missing only here, because 101's item was marked viewed.
            Assert.Equal("Bourke,Riley,Albion,Wilson,King,Australia", Tab("Unread"));
            Assert.Equal("", Tab("Applied"));
        }

        [Fact]
        public void Activity_rows_withdraw_note_review_hide_book_and_undo_a_shortlist()
        {
            using var app = SignedIn(Applicant);
            AddActivity(app, 104, PropertyActivityItemType.PendingRating, 1);
            AddActivity(app, 107, PropertyActivityItemType.Shortlisted, 0.5);
            AddActivity(app, 105, PropertyActivityItemType.Shortlisted, 0.6);
            // Liking 107 and 105 keeps their shortlist items listed; one chained assignment sets
            // both like states.
            app.Locked(s => s.PropertyState(s.Users.Single().UserID, 107, create: true).LikeState = s.PropertyState(s.Users.Single().UserID, 105, create: true).LikeState = LikeState.Liked);
            app.Do("tap [Activity]");
            app.Do("wait");

            app.Do($"tap {app.Host.NumberOf("Napier Street") + 2}");   // after its note icon: Withdraw
            Assert.Contains("You cannot withdraw a paid application", app.Screen);
            app.Do("answer OK");
            // Brunswick St is only received, so the same Withdraw position asks for confirmation
            // and the row turns to Withdrawn at once.
            app.Do($"tap {app.Host.NumberOf("Brunswick Street") + 2}");
            app.Do("answer Yes");
            // Line picks that one row so its status and "now" age are checked on it alone.
            Assert.Contains("| Withdrawn | now |", Line(app.Screen, "Brunswick Street"));

            app.Do($"tap {app.Host.NumberOf("King Street") + 1}");      // the note icon
            app.Do("type [Write your own personal notes] Ask about parking");
            app.Do("tap [Save]");
            Assert.Contains("4/210 King Street, Newtown", app.Screen);
            Assert.Contains("Notes: Ask about parking", app.Screen);
            // The note is saved on the user's state for property 106, the King Street row.
            Assert.Equal("Ask about parking", app.Locked(s => s.PropertyState(s.Users.Single().UserID, 106).Note));

            // Property 104 got a pending rating above, so its row offers Review; Hide on that row
            // then removes Albion Street after the confirmation.
            app.Do("tap [Review]");
            Assert.Contains("== PropertyReviewPage", app.Screen);
            app.Do("back");
            app.Do("tap [Hide]");
            app.Do("answer I'm sure");
            app.Do("wait");
            Assert.DoesNotContain("Albion Street", app.Screen);

            app.Do("tap [Shortlisted]");
            app.Do($"tap {app.Host.NumberOf("9 Australia Street") + 3}");   // its Undo Shortlisting
            app.Do("wait");
            // After wait, the undone shortlisting of 107 is gone from the tab.
            Assert.DoesNotContain("Australia Street", app.Screen);
            app.Do($"tap {app.Host.NumberOf("15 Wilson Street") + 1}");     // its Book inspection button
            Assert.Contains("Select a day and time to Inspect", app.Screen);
        }

        [Fact]
        public void A_propertys_activity_lists_its_history_marks_it_viewed_and_opens_the_agents_email()
        {
            using var app = SignedIn(Applicant);
            app.Do("tap [Activity]");
            app.Do("wait");
            app.Do("tap [King Street]");
            Assert.Contains("== PropertyActivityPage", app.Screen);
            // The history lists newest first, so Processing must come before the older Received
            // row.
            var processing = app.Screen.IndexOf("[row] (circle_icon.png) | Processing");
            Assert.True(processing > 0 && processing < app.Screen.IndexOf("[row] (circle_icon.png) | Received"), app.Screen);

            // Tapping a history row opens the notification email behind it.
            app.Do("tap [Processing]");
            Assert.Contains("== EmailPage \"Notification\"", app.Screen);
            Assert.Contains("Application processing: 4/210 King Street, Newtown", app.Screen);
            Assert.Contains("images/agencies/", app.Screen);   // the agency's logo as the sender
            app.Do("back");
            app.Do("tap [back_arrow_white]");
            app.Do("wait");
            Assert.Contains("== ActivityListPage", app.Screen);
            // Opening King Street's activity marked all of 106's items viewed, while 109, not
            // opened, stays unread.
            Assert.True(app.Locked(s => s.ActivityItems.Where(r => r.PropertyID == 106).All(r => r.Viewed)));
            Assert.False(app.Locked(s => s.ActivityItems.Where(r => r.PropertyID == 109).Any(r => r.Viewed)));

            // A deep link opens a property's activity directly, here Brunswick Street's by its ID.
            app.Do("link https://www.torrelor.example/activitysummary?id=109");
            app.Do("wait");
            Assert.Contains("== PropertyActivityPage", app.Screen);
            Assert.Contains("5/120 Brunswick Street, Fitzroy", app.Screen);
            Assert.Contains("[row] (circle_icon.png) | Received", app.Screen);
        }
    }
}
