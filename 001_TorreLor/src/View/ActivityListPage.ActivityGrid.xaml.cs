/*
 * Builds the layout for one row of the property activity list and opens the note editor when a
 * row's note control is tapped. BuildPropertyActivityGrid makes a bordered grid: a count badge on
 * the left, a view chosen by activity type in the centre, and an arrow on the right. Time and note
 * controls are laid over the centre cell. Its bindings have no source of their own, so they
 * resolve against whichever item later becomes the grid's BindingContext. Both note controls lead
 * to Note_Clicked, which reads that item back from the sender's inherited BindingContext and
 * passes its property details to the page's note popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Xamarin.Essentials;
using TorreLor.ViewModel.MyActivity;
using TorreLor.Model;
using TorreLor.View;
using TorreLor.Converters;
using TorreLor.Extensions;
using Xamarin.Forms.Xaml;
using TorreLor.Services;
using TorreLor.View.ContentViews;
using TorreLor.View.ContentViews.PropertyActivity;

namespace TorreLor.View
{
    public partial class ActivityListPage : ContentPage
    {
        #region Notes

        /// <summary>
        /// The grid is returned even when construction throws part way, because the catch only
        /// logs, so a caller may get a grid that lacks its later children. paType picks the view
        /// that fills the centre cell. A value the switch does not handle leaves the centre with
        /// only the notes strip.
        /// </summary>
        private Grid BuildPropertyActivityGrid(PropertyActivityItemType paType)
        {

            Grid mainGrid = new Grid();
            try
            {

                

                mainGrid.RowSpacing = 0;
                mainGrid.BackgroundColor=Color.White;
                // Rows are a 1px top separator, the star-sized content, a 1px bottom separator and
                // a 10px gap before the next row.
                mainGrid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height=new GridLength(1, GridUnitType.Absolute)},
                    new RowDefinition{Height=new GridLength(1, GridUnitType.Star)},
                    new RowDefinition{Height=new GridLength(1, GridUnitType.Absolute)},
                    new RowDefinition{Height=new GridLength(10, GridUnitType.Absolute)}


                };
                // Columns are a 25px gutter for the count badge, the star-sized content and a 25px
                // gutter for the arrow.
                mainGrid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{Width=new GridLength(25, GridUnitType.Absolute)},
                    new ColumnDefinition{Width=new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width=new GridLength(25, GridUnitType.Absolute)}

                };

                var ln = new BoxView { HeightRequest = 1, Color = Model.Colors.LightMediumGrey, HorizontalOptions = LayoutOptions.FillAndExpand };

                mainGrid.Children.Add(ln, 0, 0);
                // The top separator is placed in row 0 and spanned across all three columns, so it
                // runs the full width of the row.
                Grid.SetColumnSpan(ln, 3);

                AbsoluteLayout layout = new AbsoluteLayout();
                var image = new Image
                {
                    Source = Application.Current.Resources["CircleIcon"].ToString()
                };


                // The fourth Binding argument is the converter parameter, not the source. The
                // converter therefore receives this item's PropertyID together with
                // vm.ActivityList and returns whether the badge circle is shown.
                image.SetBinding(IsVisibleProperty, new Binding("PropertyID", BindingMode.Default, new PropertyActivityCountBoolConverter(), vm.ActivityList)); 


                layout.Children.Add(image, new Rectangle(5, 30, 20, 20));


                var activityCountLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = 11.0,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

               

                // The count text comes from the same PropertyID and list pair, this time through
                // PropertyActivityCountConverter.
                activityCountLabel.SetBinding(Label.TextProperty, new Binding("PropertyID", BindingMode.Default, new PropertyActivityCountConverter(), vm.ActivityList));


                // The label uses the same 20x20 box at (5,30) as the circle, so the centred count
                // text sits on top of the circle.
                layout.Children.Add(activityCountLabel, new Rectangle(5, 30, 20, 20));

                mainGrid.Children.Add(layout, 0, 1);



                StackLayout stack = new StackLayout();

                stack.Spacing = 0;

                // Each case builds a different view type and binds it to item members by path. Any
                // view added here sits above the notes strip, which is appended to the same stack
                // afterwards.
                switch (paType)
                {
                    case PropertyActivityItemType.ApplicationUpdate:
                        ApplicationActivityView view = new ApplicationActivityView();
                        view.SetBinding(ApplicationActivityView.StatusIDProperty, "StatusID");
                        view.SetBinding(ApplicationActivityView.StatusNameProperty, "StatusName");
                        view.SetBinding(ApplicationActivityView.DateAddedUTCProperty, "DateAddedUTC");
                        view.SetBinding(ApplicationActivityView.TimeSinceProperty, "TimeSinceDate");

                        view.SetBinding(ApplicationActivityView.PropertyProperty, "PropDetail");

                        view.SetBinding(ApplicationActivityView.UserIDProperty, "UserID");
                        view.SetBinding(ApplicationActivityView.InitialsProperty, "Initials");
                        view.SetBinding(ApplicationActivityView.GroupCountProperty, "GroupCount");

                        stack.Children.Add(view);
                        break;
                    case PropertyActivityItemType.MoveIn:
                        MoveInActivityView mview = new MoveInActivityView();
                        // The "." path binds the whole row item, not one of its members, to
                        // PropertyActivity.
                        mview.SetBinding(MoveInActivityView.PropertyActivityProperty, ".");
                        stack.Children.Add(mview);
                        break;
                    case PropertyActivityItemType.PendingRating:
                        PendingRatingActivityView pview = new PendingRatingActivityView();
                        pview.SetBinding(PendingRatingActivityView.PropertyActivityProperty, ".");
                        pview.SetBinding(PendingRatingActivityView.UserIDProperty, "UserID");
                        pview.SetBinding(PendingRatingActivityView.InitialsProperty, "Initials");
                        pview.SetBinding(PendingRatingActivityView.GroupCountProperty, "GroupCount");

                        stack.Children.Add(pview);
                        break;
                    case PropertyActivityItemType.PropertyRemoved:
                        PropertyRemovedActivityView ppview = new PropertyRemovedActivityView();
                        ppview.SetBinding(PropertyRemovedActivityView.PropertyActivityProperty, ".");
                        ppview.SetBinding(PropertyRemovedActivityView.UserIDProperty, "UserID");
                        ppview.SetBinding(PropertyRemovedActivityView.InitialsProperty, "Initials");
                        ppview.SetBinding(PropertyRemovedActivityView.GroupCountProperty, "GroupCount");

                        stack.Children.Add(ppview);
                        break;
                    case PropertyActivityItemType.ROLEvent:
                        ROLEventActivityView rview = new ROLEventActivityView();
                        rview.SetBinding(ROLEventActivityView.DateAddedUTCProperty, "DateAddedUTC");
                        rview.SetBinding(ROLEventActivityView.EventDateProperty, "EventDate");
                        rview.SetBinding(ROLEventActivityView.StatusIDProperty, "StatusID");
                        rview.SetBinding(ROLEventActivityView.StatusNameProperty, "StatusName");
                        rview.SetBinding(ROLEventActivityView.TimeSinceProperty, "TimeSinceDate");

                        rview.SetBinding(ROLEventActivityView.PropertyProperty, "PropDetail");

                        rview.SetBinding(ROLEventActivityView.UserIDProperty, "UserID");
                        rview.SetBinding(ROLEventActivityView.InitialsProperty, "Initials");
                        rview.SetBinding(ROLEventActivityView.GroupCountProperty, "GroupCount");

                        // The ROLEvent view's booking request is routed to the page's
                        // BookingView_ShowPopup. The handler is attached once for each grid built.
                        rview.ShowBookingView += BookingView_ShowPopup;

                        stack.Children.Add(rview);
                        break;
                    case PropertyActivityItemType.Shortlisted:
                        ShortlistedActivityView sview = new ShortlistedActivityView();
                        sview.SetBinding(ShortlistedActivityView.PropertyActivityProperty, ".");

                        sview.ShowBookingView += BookingView_ShowPopup;
                        // Shortlisted rows have two page handlers: one for the booking popup and
                        // one for requesting times.
                        sview.RequestTimes += BookingView_RequestTimes;

                        stack.Children.Add(sview);
                        break;
                    case PropertyActivityItemType.AgentContacted:
                        AgentContactedActivityView acview = new AgentContactedActivityView();
                        acview.SetBinding(AgentContactedActivityView.PropertyActivityProperty, ".");

                        stack.Children.Add(acview);
                        break;

                    // Inactivated and unsubscribed enquiries fall through to the same view and
                    // bindings.
                    case PropertyActivityItemType.EnquiryInactivated:
                    case PropertyActivityItemType.EnquiryUnsubscribed:
                        InactiveEnquiryActivityView iview = new InactiveEnquiryActivityView();

                        iview.SetBinding(InactiveEnquiryActivityView.StatusNameProperty, "StatusName");             
                        iview.SetBinding(InactiveEnquiryActivityView.TimeSinceProperty, "TimeSinceDate");
                        iview.SetBinding(InactiveEnquiryActivityView.PropertyProperty, "PropDetail");

                        iview.SetBinding(InactiveEnquiryActivityView.UserIDProperty, "UserID");
                        iview.SetBinding(InactiveEnquiryActivityView.InitialsProperty, "Initials");
                        iview.SetBinding(InactiveEnquiryActivityView.GroupCountProperty, "GroupCount");

                        stack.Children.Add(iview);
                        break;
                }

               
                var arrow = new Image
                {
                    Source = "arrow_right_lightgrey.png",
                    WidthRequest = 10,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The arrow sits in the right gutter of the content row.
                mainGrid.Children.Add(arrow, 2, 1);


                AbsoluteLayout notesLayout = new AbsoluteLayout();
                // The whole notes strip shows or hides according to PropDetail.Note, passed
                // through InverseStringIsNullOrWhiteSpaceConverter.
                notesLayout.SetBinding(AbsoluteLayout.IsVisibleProperty, new Binding("PropDetail.Note", BindingMode.Default, new InverseStringIsNullOrWhiteSpaceConverter(), null));


                BoxView notelineBV = new BoxView();
                notelineBV.Color = Colors.LightMediumGrey;
                notelineBV.HeightRequest = 1;
                notelineBV.HorizontalOptions = LayoutOptions.FillAndExpand;
                // PositionProportional puts the line at the top-left and WidthProportional
                // stretches it to the full width. Its height stays an absolute 1px.
                notesLayout.Children.Add(notelineBV, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);



                // A bold "Notes: " prefix and the bound note text are combined into one formatted
                // label.
                FormattedString noteSource = new FormattedString();
                var nameSpan = new Span { Text = "Notes: ", ForegroundColor = Color.Black, FontSize = 14, FontAttributes = FontAttributes.Bold };
                noteSource.Spans.Add(nameSpan);

                var noteSpan = new Span { ForegroundColor = Color.Black, FontSize = 14 };

                // Only this span is bound, so the prefix stays fixed while the note text follows
                // PropDetail.Note.
                noteSpan.SetBinding(Span.TextProperty, "PropDetail.Note");

                noteSource.Spans.Add(noteSpan);

                Label noteLabel = new Label();
                // NoWrap keeps the note on a single line however long it is.
                noteLabel.LineBreakMode = LineBreakMode.NoWrap;

                noteLabel.FormattedText = noteSource;

                noteLabel.Margin = new Thickness(0, 6, 0, 6);

                // With the All flag, the (0,0,1,1) box fills the notes layout, so the label lies
                // over the separator line drawn at its top.
                notesLayout.Children.Add(noteLabel, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);



                stack.Children.Add(notesLayout);


                // The stack goes into the centre cell. buttonLayout and noteButtonLayout are added
                // to that same cell later, so they are drawn over it, not beside it.
                mainGrid.Children.Add(stack, 1, 1);



                // Being 50px high and aligned to Start, this layout covers only the top band of
                // the centre cell.
                var buttonLayout = new AbsoluteLayout
                {
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Start
                };

                var stackButton = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.White
                };

                var timeLbl = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 10,
                    TextColor = Colors.LightMediumGrey
               
                };

                // The time label binds to TimeSinceDate, the same member the type-specific views
                // receive as TimeSince.
                timeLbl.SetBinding(Label.TextProperty, "TimeSinceDate");

                stackButton.Children.Add(timeLbl);

                var noteButton = new ImageButton
                {
                    Source = "take_note_icon.png",
                    BackgroundColor = Color.White,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center
                };
                // The note icon uses the same handler as the invisible button below, so both open
                // the editor for this row.
                noteButton.Clicked += Note_Clicked;
                stackButton.Children.Add(noteButton);


                // XProportional with x=1 right-aligns the 100x20 strip. Its y of 30 and its size
                // stay absolute, so the strip sits 30px below the top of the centre cell.
                buttonLayout.Children.Add(stackButton, new Rectangle(1, 30, 100, 20), AbsoluteLayoutFlags.XProportional);

                mainGrid.Children.Add(buttonLayout, 1, 1);

                var noteButtonLayout = new AbsoluteLayout
                {
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.End
                };

                var notestack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                // A transparent button over the bottom 30px of the centre cell turns the note line
                // into a tap target.
                var noteInvisibleButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };

                // It uses the same visibility binding as the notes strip, so the tap target exists
                // only when the strip is shown.
                noteInvisibleButton.SetBinding(IsVisibleProperty, new Binding("PropDetail.Note", BindingMode.Default, new InverseStringIsNullOrWhiteSpaceConverter(), null));

                noteInvisibleButton.Clicked += Note_Clicked;
                notestack.Children.Add(noteInvisibleButton);
                // With the All flag, the (0,1,1,1) box fills the 30px layout, so the button covers
                // its full width and height.
                noteButtonLayout.Children.Add(notestack, new Rectangle(0, 1, 1, 1), AbsoluteLayoutFlags.All);



                mainGrid.Children.Add(noteButtonLayout, 1, 1);

                // The bottom separator goes in row 2 and spans all columns.
                BoxView line = new BoxView { HeightRequest = 1, Color = Model.Colors.LightMediumGrey, HorizontalOptions = LayoutOptions.FillAndExpand };
               
                mainGrid.Children.Add(line, 0, 2);
                Grid.SetColumnSpan(line, 3);


                // The same variable is reused for the 10px light grey gap in row 3, which
                // separates this row from the next.
                line = new BoxView { HeightRequest = 10, Color = Model.Colors.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand };
               
                mainGrid.Children.Add(line, 0, 3);
                Grid.SetColumnSpan(line, 3);


            }
            catch(Exception ex)
            {
                // Failures are only logged. Control then falls through to return whatever was
                // built before the exception.
                Logger.LogError("ActivityListPage", "BuildPropertyActivityGrid", ex);
            }

            return mainGrid;

        }

        private void Note_Clicked(object sender, EventArgs e)
        {
			try
			{ 
    			// A null mobile number is replaced with an empty string, so the event dictionary
    			// never holds a null value.
    			LoggerService.TrackEvent("ActivityListPage.Note_Clicked", new Dictionary<string, string> { { "Mobile", App.User.Mobile ?? string.Empty } });

				// The sender is either the note ImageButton or the invisible Button. Both inherit
				// their BindingContext from the grid, which is the row's item.
				var c = sender as VisualElement;

				if (c != null)
				{
	            	// If the context is not a PropertyActivityItemModel, nothing happens and no
	            	// error is raised.
	            	var model = c.BindingContext as PropertyActivityItemModel;
	            	if(model != null)
	            	{
	                	// Items without PropDetail open no popup, because the editor needs a
	                	// property to attach the note to.
	                	if (model.PropDetail != null)
						{
							// The editor's property is set before its events are attached and
							// before it becomes visible, so the popup opens already showing this
							// property's note.
							cvNoteOnPropertyView.Property = model.PropDetail;
							AddNoteOnPropertyEvents();
							cvNoteOnPropertyView.IsVisible = true;
							cvNoteOnPropertyView.ShowNoteOnPropertyPopUp(true);

						}

	            	}
				}
	        }
	        catch(Exception ex)
	        {
	            // Exceptions from tracking or from opening the popup are logged and swallowed, so
	            // a failed tap leaves the page as it was.
	            Logger.LogError("ActivityListPage", "Note_Clicked", ex);
	        }
        }
        #endregion
    }
}
