using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreLor.Model;
using TorreLor.CustomRenderers;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using System.ComponentModel;
using Xamarin.Forms.Xaml;
using TorreLor.Services;
using TorreLor.Extensions;

namespace TorreLor.View.ContentViews
{
	public partial class BookingView : ContentView
	{
		void BuildTimesNotSuitable()
		{
			try
			{
				// The flag is cleared each time this dialog is built.
				showTimesNotSuitable = false;

				String placeHolderPhrase = "Send the agent a brief note detailing your preferred " + Culture.Inspection.ToLower() + " times";
				// On iOS the bound message is prefilled with the same text as the placeholder. The
				// focus handler and the button command below both compare against this exact
				// string to tell untouched text from a real note.
				if( DeviceInfoService.IsIOS )
				{
					vm.Message = placeHolderPhrase;
				}

				StackLayout body = new StackLayout();
				body.Spacing = 0;
				body.Padding = 10;
				body.VerticalOptions = LayoutOptions.CenterAndExpand;
				body.HorizontalOptions = LayoutOptions.CenterAndExpand;

				Label topLabel = new Label();
				topLabel.Text = "Times not suitable?";
				topLabel.TextColor = Colors.DarkGrey;
				topLabel.FontSize = 20;
				topLabel.HorizontalTextAlignment = TextAlignment.Center;
				body.Children.Add( topLabel );

				Label bottomLabel = new Label();
				bottomLabel.Text = "You can request that the agent provide you with alternative " + Culture.Inspection.ToLower() + " times";
				bottomLabel.TextColor = Colors.DarkGrey;
				bottomLabel.FontSize = 14;
				bottomLabel.LineBreakMode = LineBreakMode.WordWrap;
				bottomLabel.HorizontalTextAlignment = TextAlignment.Center;
				bottomLabel.Margin = new Thickness( 10, 0, 10, 10 );
				body.Children.Add( bottomLabel );

				CustomFrame frMessage = new CustomFrame();
				frMessage.BorderColor = Colors.Grey;
				frMessage.BackgroundColor = Colors.VeryLightGrey;
				frMessage.HasShadow = false;
				frMessage.Padding = 5;
				frMessage.HorizontalOptions = LayoutOptions.FillAndExpand;

				CustomEditor ceMessage = new CustomEditor();
				// The two-way binding pushes typed text into Message. This is how the button
				// command reads the note through vm.Message without touching the editor.
				ceMessage.SetBinding( Editor.TextProperty, new Binding( "Message", BindingMode.TwoWay ) );
				ceMessage.TextColor = Colors.Grey;
				ceMessage.FontSize = 12;
				ceMessage.BackgroundColor = Colors.VeryLightGrey;
				ceMessage.HideBorder = true;
				ceMessage.Placeholder = placeHolderPhrase;
				ceMessage.HeightRequest = 100;
				// On focus, an untouched iOS prefill is cleared so typing starts empty. The popup
				// then slides up 100 units over 100 ms, and the Unfocused handler slides it back
				// to 0.
				ceMessage.Focused += async ( sender, e ) =>
				{
					if( DeviceInfoService.IsIOS && vm.Message == placeHolderPhrase )
					{
						vm.Message = "";
					}
					ceMessage.TextColor = Colors.DarkGrey;
					await frPopUp.TranslateTo( 0, -100, 100 );
				};
				ceMessage.Unfocused += async ( sender, e ) =>
				{
					await frPopUp.TranslateTo( 0, 0, 100 );
				};
				ceMessage.HorizontalOptions = LayoutOptions.StartAndExpand;
				ceMessage.VerticalOptions = LayoutOptions.StartAndExpand;

				frMessage.Content = ceMessage;
				body.Children.Add( frMessage );

				// Both request builders reuse the same popup. cvFrameContent receives the body and
				// cvFooter receives the action button, so each call replaces whatever an earlier
				// dialog put there.
				cvFrameContent.Content = body;



				Frame frame = new Frame();
				frame.BackgroundColor = Colors.GetDynamicResource( Colors.Orange, "SecondaryColor" );
				frame.HasShadow = false;
				frame.Margin = new Thickness( 10, 5 );
				frame.Padding = new Thickness( 10, 5 );
				frame.HeightRequest = 40;
				frame.HorizontalOptions = LayoutOptions.FillAndExpand;
				// The tap has three outcomes, checked in order. If the message still equals the
				// placeholder, it is only cleared and nothing is sent, so a first tap on an
				// untouched iOS prefill just empties it. If the country is Scotland and there are
				// questions, the prequalification panel opens. Otherwise the request is sent.
				frame.GestureRecognizers.Add( new TapGestureRecognizer
				{
					Command = new Command( async () =>
					{
						if( vm.Message == placeHolderPhrase )
						{
							vm.Message = "";
						}
						else if( PreferencesService.Country == Country.Scotland && vm.PrequalQuestions.Count > 0 )
						{
							// The request type is stored on the view model so that
							// PrequalFinishedButton_Clicked knows which request to submit once the
							// questions pass.
							vm.PrequalRequestType = RequestType.NotSuitable;
							slPrequal.IsVisible = true;
						}
						else
						{
							// The editor is unfocused before the await, so its Unfocused handler
							// moves the popup back down while the request is sent.
							ceMessage.Unfocus();
							await SubmitRequest( RequestType.NotSuitable );
						}
					} )
				} );

				Label label = new Label();
				label.Text = "Request times";
				label.TextColor = Color.White;
				label.FontSize = 16;
				label.HorizontalTextAlignment = TextAlignment.Center;
				label.VerticalTextAlignment = TextAlignment.Center;
				frame.Content = label;

				cvFooter.Content = frame;

				// The popup is only made visible here. Unlike BuildRequestTimes, this path does
				// not run ShowDialogAnimation, so there is no slide-in or background dimming.
				frPopUp.IsVisible = true;
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "BuildTimesNotSuitable", e );
			}
		}

		void BuildRequestTimes()
		{
			try
			{
				String placeHolderPhrase = "Send the agent a brief note detailing your preferred " + Culture.Inspection.ToLower() + " times";
				if( DeviceInfoService.IsIOS )
				{
					// This is the same iOS prefill as in BuildTimesNotSuitable. It is cleared on
					// focus, or by the first button tap if left unchanged.
					vm.Message = placeHolderPhrase;
				}

				StackLayout body = new StackLayout();
				body.Spacing = 0;
				body.Padding = 10;
				body.VerticalOptions = LayoutOptions.CenterAndExpand;
				body.HorizontalOptions = LayoutOptions.CenterAndExpand;

				Label bottomLabel = new Label();
				bottomLabel.Text = "Request a time to suit you";
				bottomLabel.TextColor = Colors.DarkGrey;
				bottomLabel.FontSize = 14;
				bottomLabel.LineBreakMode = LineBreakMode.WordWrap;
				bottomLabel.HorizontalTextAlignment = TextAlignment.Center;
				bottomLabel.Margin = new Thickness( 0, 0, 0, 10 );
				body.Children.Add( bottomLabel );

				CustomFrame frMessage = new CustomFrame();
				frMessage.BorderColor = Colors.Grey;
				frMessage.BackgroundColor = Colors.VeryLightGrey;
				frMessage.HasShadow = false;
				frMessage.Padding = 5;
				frMessage.HorizontalOptions = LayoutOptions.FillAndExpand;

				CustomEditor ceMessage = new CustomEditor();
				ceMessage.SetBinding( Editor.TextProperty, new Binding( "Message", BindingMode.TwoWay ) );
				ceMessage.TextColor = Colors.Grey;
				ceMessage.FontSize = 12;
				ceMessage.BackgroundColor = Colors.VeryLightGrey;
				ceMessage.HideBorder = true;
				ceMessage.Placeholder = placeHolderPhrase;
				ceMessage.HeightRequest = 100;
				ceMessage.Focused += async ( sender, e ) =>
				{
					if( DeviceInfoService.IsIOS && vm.Message == placeHolderPhrase )
					{
						vm.Message = "";
					}
					ceMessage.TextColor = Colors.DarkGrey;
					await frPopUp.TranslateTo( 0, -100, 100 );
				};
				ceMessage.Unfocused += async ( sender, e ) =>
				{
					await frPopUp.TranslateTo( 0, 0, 100 );
				};
				ceMessage.HorizontalOptions = LayoutOptions.StartAndExpand;
				ceMessage.VerticalOptions = LayoutOptions.StartAndExpand;

				frMessage.Content = ceMessage;
				body.Children.Add( frMessage );

				cvFrameContent.Content = body;



				Frame frame = new Frame();
				// The button colour comes from the view model here, not from the SecondaryColor
				// dynamic resource that the other dialogs use.
				frame.BackgroundColor = vm.SelectBackgroundAndBorderColor;
				frame.HasShadow = false;
				frame.Margin = new Thickness( 10, 5 );
				frame.Padding = new Thickness( 10, 5 );
				frame.HeightRequest = 40;
				frame.HorizontalOptions = LayoutOptions.FillAndExpand;
				frame.GestureRecognizers.Add( new TapGestureRecognizer
				{
					Command = new Command( async () =>
					{
						if( vm.Message == placeHolderPhrase )
						{
							vm.Message = "";
						}
						else if( PreferencesService.Country == Country.Scotland && vm.PrequalQuestions.Count > 0 )
						{
							// This works the same way as BuildTimesNotSuitable, but the stored
							// request type is AdviseWhenTimes. That type is not NotSuitable, so
							// after the questions pass PrequalFinishedButton_Clicked submits it
							// and saves the answers.
							vm.PrequalRequestType = RequestType.AdviseWhenTimes;
							slPrequal.IsVisible = true;
						}
						else
						{
							ceMessage.Unfocus();
							await SubmitRequest( RequestType.AdviseWhenTimes );
						}
					} )
				} );

				Label label = new Label();
				label.Text = "Request times";
				label.TextColor = Color.White;
				label.FontSize = 16;
				label.HorizontalTextAlignment = TextAlignment.Center;
				label.VerticalTextAlignment = TextAlignment.Center;
				frame.Content = label;

				cvFooter.Content = frame;

				// The popup slides up from below while the background fades in.
				ShowDialogAnimation( frPopUp, slBackground );
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "BuildRequestTimes", e );
			}
		}

		void BuildRequireAppPreApproval()
		{
			try
			{
				Label topLabel = new Label();
				topLabel.Text = "Unfortunately, this agency requires you to have submitted an application with pre-approval prior to registering to view the property.";
				topLabel.TextColor = Colors.DarkGrey;
				topLabel.FontSize = 16;
				topLabel.HorizontalTextAlignment = TextAlignment.Center;
				topLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
				topLabel.Margin = new Thickness( 20, 20, 20, 30 );
				cvFrameContent.Content = topLabel;

				CustomFrame frame = new CustomFrame();
				frame.BackgroundColor = Colors.GetDynamicResource( Colors.Orange, "SecondaryColor" );
				frame.HasShadow = false;
				frame.Padding = new Thickness( 10, 5 );
				frame.HeightRequest = 40;
				frame.HorizontalOptions = LayoutOptions.FillAndExpand;
				frame.GestureRecognizers.Add( new TapGestureRecognizer
				{
					Command = new Command( async () =>
					{
						try
						{
							// The isNavigating flag makes repeated taps return early while one tap
							// is still awaiting navigation or the email call.
							if( isNavigating )
							{
								return;
							}

							isNavigating = true;

							// There are three apply routes, tried in order: the 2Apply flow, the
							// property's apply link, and, if neither applies, an emailed PDF
							// application form.
							if( vm.Property.ApplyWith2Apply )
							{
								// Applications are enabled for the user's account before the
								// 2Apply link is opened, if they are not enabled already.
								if( !App.User.AppEnabled )
								{
									await Services.UserService.Instance.EnableTAApplications( App.User.UserID );
								}

								await TwoApplyService.OpenTwoApplyCustomLink( vm.Property.ID );
								isNavigating = false;

								HideDialog();
							}
							else if( OpenApplyLink( vm.Property.ApplyLink ) )
							{
								isNavigating = false;
								HideDialog();
							}
							else
							{
								isNavigating = false;
								// Processing stays true for the whole email call and for building
								// the result message.
								vm.Processing = true;

								bool success = await App.ApplicationService.EmailPDFApplication( vm.Property.ID );

								if( success == false )
								{
									// A failed email delays the failure message by one second,
									// while Processing is still true. A successful email shows its
									// message at once.
									await Task.Delay( 1000 );
								}
								// The dialog stays open. Its text and button are swapped for the
								// outcome message, whose OK button closes it.
								BuildEmailPDFApplicationMessage( success );

								vm.Processing = false;
							}
						}
						catch( Exception e )
						{
							Logger.LogError( "BookingView", "BuildRequireAppPreApproval - TapGestureRecognizer", e );
						}

						// This reset also runs after the catch block, so a failing route still
						// leaves the button usable.
						isNavigating = false;
					} )
				} );

				Label label = new Label();
				label.Text = "Apply";
				label.TextColor = Color.White;
				label.FontSize = 16;
				label.HorizontalTextAlignment = TextAlignment.Center;
				label.VerticalTextAlignment = TextAlignment.Center;
				frame.Content = label;

				cvFooter.Content = frame;

				ShowDialogAnimation( frPopUp, slBackground );
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "BuildRequireAppPreApproval", e );
			}
		}

		/// <summary>
		/// This builds the result dialog for the PDF email. The success and failure texts differ
		/// only in the label, and both show a single OK button that hides the dialog.
		/// </summary>
		void BuildEmailPDFApplicationMessage( bool success )
		{
			try
			{
				Label topLabel = new Label();
				topLabel.Text = success
					? "Please check your email for the Application Form"
					: "Sorry, we are unable to email you the Application Form. To apply, please contact the agent directly.";
				topLabel.TextColor = Colors.DarkGrey;
				topLabel.FontSize = 16;
				topLabel.HorizontalTextAlignment = TextAlignment.Center;
				topLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
				topLabel.Margin = new Thickness( 20, 20, 20, 30 );
				cvFrameContent.Content = topLabel;

				CustomFrame frame = new CustomFrame();
				frame.BackgroundColor = Colors.GetDynamicResource( Colors.Orange, "SecondaryColor" );
				frame.HasShadow = false;
				frame.Padding = new Thickness( 10, 5 );
				frame.HeightRequest = 40;
				frame.HorizontalOptions = LayoutOptions.FillAndExpand;
				frame.GestureRecognizers.Add( new TapGestureRecognizer
				{
					Command = new Command( () =>
					{
						HideDialog();
					} )
				} );

				Label label = new Label();
				label.Text = "OK";
				label.TextColor = Color.White;
				label.FontSize = 16;
				label.HorizontalTextAlignment = TextAlignment.Center;
				label.VerticalTextAlignment = TextAlignment.Center;
				frame.Content = label;

				cvFooter.Content = frame;
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "BuildEmailPDFApplicationMessage", e );
			}
		}

		void ShowDialogAnimation( VisualElement visibleElement, VisualElement backgroundElement )
		{
			try
			{
				// The element first moves down by the background's full height, so it starts off
				// the visible area. For example, with a background height of 600, TranslationY
				// goes from 600 to 0 over 200 ms, while the background opacity goes from 0 to 0.5.
				visibleElement.TranslationY = backgroundElement.Height;
				backgroundElement.IsVisible = true;
				visibleElement.IsVisible = true;
				// OnDimmingMenu is raised with null event args once the background is shown.
				OnDimmingMenu?.Invoke( this, null );

				Animation backgroundAnimation = OpacityAnimation( backgroundElement, 0, 0.5 );
				Animation menuAnimation = TranslateYAnimation( visibleElement, backgroundElement.Height, 0 );
				// The two animations run at the same time. They have different handle names, so
				// starting one does not replace the other. Each ticks every 16 ms for 200 ms, and
				// both have empty finished callbacks.
				this.Animate( "ShowBackground", backgroundAnimation, 16, 200, Easing.Linear, ( d, f ) => { }, null );
				this.Animate( "ShowVisibleElement", menuAnimation, 16, 200, Easing.Linear, ( d, f ) => { }, null );
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "ShowDialogAnimation", e );
			}
		}

		static Animation TranslateYAnimation( VisualElement element, double from, double to )
		{
			try
			{
				// The returned Animation writes each interpolated value between from and to into
				// TranslationY. It only runs once it is passed to Animate, as ShowDialogAnimation
				// does.
				return new Animation( d =>
				{
					element.TranslationY = d;
				}, from, to );
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "OpacityAnimation", e );
				return null;
			}
		}

		static Animation OpacityAnimation( VisualElement element, double from, double to )
		{
			try
			{
				return new Animation( d =>
				{
					element.Opacity = d;
				}, from, to );
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "OpacityAnimation", e );
				return null;
			}
		}

		static void OnPropertyChanged( BindableObject bindable, object oldValue, object newValue )
		{
			try
			{
				// This is a bindable-property change callback. A null new value is ignored, so the
				// view model keeps the property it already had.
				if( newValue != null )
				{
					( ( BookingView ) bindable ).vm.Property = ( PropertyModel ) newValue;
				}
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "OnPropertyChanged", e );
			}
		}
		public async void PrequalFinishedButton_Clicked( object sender, EventArgs e )
		{
			try
			{
				if( isNavigating )
				{
					return;
				}

				// Review the answers.
				vm.LoadingQuestions = true;
				isNavigating = true;
				// Both flags start true and are only set false. missingAnswers becomes false at
				// the first question whose IsValid is false, and the loop stops there. Questions
				// after that one are neither checked nor stamped with IDs.
				bool missingAnswers = true;
				bool unsuitables = true;
				List<PreQualificationQuestion> failedQuestions = new List<PreQualificationQuestion>();
				foreach( PreQualificationQuestion preQualificationQuestion in vm.PrequalQuestions )
				{
					if( !preQualificationQuestion.IsValid )
					{
						missingAnswers = false;
						break;
					}
					// An answer only fails when the question has a non-empty RequiredAnswer that
					// differs from it. For example, if RequiredAnswer is "Yes" and the answer is
					// "No", unsuitables becomes false and the question is added to
					// failedQuestions. An empty RequiredAnswer accepts any answer.
					if( !string.IsNullOrEmpty( preQualificationQuestion.QuestionSettings.RequiredAnswer )
						&& preQualificationQuestion.Answer.Answer != preQualificationQuestion.QuestionSettings.RequiredAnswer )
					{
						unsuitables = false;
						failedQuestions.Add( preQualificationQuestion );
					}
					// Adding these IDs to be able to save the answers. Only do it when making a new request.
					if( vm.PrequalRequestType != RequestType.NotSuitable )
					{
						// The agent ID is taken from the view's Property, while the failed-email
						// branch below uses vm.Property.
						preQualificationQuestion.Answer.AgentID = Property.Agent.ID;
						preQualificationQuestion.Answer.QuestionID = preQualificationQuestion.QuestionID;
						preQualificationQuestion.Answer.LastUpdatedUTC = DateTime.UtcNow;
					}
				}
				// Invalid answers take priority. The unsuitable popup and the failure email only
				// happen when every question passed IsValid.
				if( !missingAnswers )
				{
					ShowMissingAnswersPopup();
				}
				else if( !unsuitables )
				{
					// ShowUnsuitablePopup is async void, so its alert is not awaited. The failure
					// email and HideDialog go ahead while the alert is showing.
					ShowUnsuitablePopup();

					// The email is only sent when the view model has a property.
					// ShowUnsuitablePopup uses the same null check to choose its wording.
					if( vm.Property != null )
					{
						await App.BookingService.SendFailedQualificationEmail( vm.Property, failedQuestions );
					}

					HideDialog();
				}
				else
				{
					slPrequal.IsVisible = false;

					// For NotSuitable, the questions are handed to OnPrequalCompleted, with the
					// question list as sender, and the method returns. Nothing is submitted or
					// saved here, and the IDs were not stamped in the loop.
					if( vm.PrequalRequestType == RequestType.NotSuitable )
					{
						OnPrequalCompleted?.Invoke( vm.PrequalQuestions, null );
						return;
					}
					else
					{
						// The request is submitted first, then the answers are saved under the
						// agent ID stamped during the loop.
						await SubmitRequest( vm.PrequalRequestType );
						await App.BookingService.SavePrequalificationAnswersAsync( Property.Agent.ID, vm.PrequalQuestions );
					}
				}

				isNavigating = false;
				vm.LoadingQuestions = false;
			}
			catch( Exception ex )
			{
				Logger.LogError( "BookingView", "PrequalFinishedButton_Clicked", ex );
			}
		}

		public async Task SaveMultipleAnswers()
		{
			try
			{
				// Each answer is copied from vm.PrequalQuestions into every prospect group's
				// matching question, matched by QuestionID. After that, every group is saved in
				// one call.
				foreach( MultiplePreQualificationQuestion multipleQuestion in vm.MultipleQuestions )
				{
					foreach( PreQualificationQuestion prospectQuestion in multipleQuestion.PreQualificationQuestions )
					{
						PreQualificationAnswer answer = vm.PrequalQuestions.Find( x => x.QuestionID == prospectQuestion.QuestionID ).Answer;
						if( answer != null )
						{
							// Each prospect question gets its own answer object holding the
							// source answer text, so the IDs written here stay per prospect.
							prospectQuestion.Answer = new PreQualificationAnswer { Answer = answer.Answer };
							// The agent and prospect IDs come from the group, not from the source
							// answer. This lets the same answer text be stored once per prospect.
							prospectQuestion.Answer.AgentID = multipleQuestion.AgentID;
							prospectQuestion.Answer.LastUpdatedUTC = DateTime.UtcNow;
							prospectQuestion.Answer.ProspectID = multipleQuestion.ProspectID;
							prospectQuestion.Answer.QuestionID = prospectQuestion.QuestionID;
						}
					}
				}

				await App.BookingService.SaveMultiplePrequalificationAnswersAsync( vm.MultipleQuestions );
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "SaveAnswers", e );
			}
		}

		async void ShowMissingAnswersPopup()
		{
			try
			{
				await DialogService.DisplayAlert( "Missing fields", "Please complete all the fields marked with *", "Ok" );
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "ShowMissingAnswersPopup", e );
			}
		}

		async void ShowUnsuitablePopup()
		{
			try
			{
				// Both the address and the second sentence depend on whether vm.Property is set.
				// This matches PrequalFinishedButton_Clicked, which only sends the agent email
				// when a property exists.
				await DialogService.DisplayAlert( "Registration Failed", 
					"Unfortunately, your registration" + ( vm.Property == null ? "" : " for " + vm.Property.Address ) + " could not go through at this time.\n" +
					( vm.Property == null ? "Please contact the Agency by phone or email to organise alternative arrangements." : "An email has been sent to the agent so that they can contact you to organise alternative arrangements." ), "Ok" );
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "ShowMissingAnswersPopup", e );
			}
		}

		void PrequalList_ItemTapped( object sender, ItemTappedEventArgs e )
		{
			if( e.Item == null )
			{
				return;
			}
			// Clearing the selection removes the row highlight, so tapping the same row again
			// still raises a new tap. A null item is ignored.
			PrequalList.SelectedItem = null;
		}

		void ListView_ItemSelected( object sender, SelectedItemChangedEventArgs e )
		{
			try
			{
				// Remove the highlighted color the selected item.
				PrequalList.SelectedItem = null;
			}
			catch( Exception ex )
			{
				Logger.LogError( "BookingView", "ListView_ItemSelected", ex );
			}
		}

		private void PrequalQuestionView_Tapped( object sender, EventArgs e )
		{
			PrequalList.SelectedItem = null;
		}

		/// <summary>
		/// Checks if the apply link is valid and if so opens it in the device browser.
		/// </summary>
		/// <returns></returns>
		private bool OpenApplyLink( string applyLink )
		{
			// A null or empty link returns false without trying to open anything, so the caller
			// moves on to emailing the PDF form.
			if( string.IsNullOrEmpty( applyLink ) )
			{
				return false;
			}

			try
			{
				Uri uri = null;
				Uri.TryCreate( applyLink, UriKind.Absolute, out uri );
				if( uri == null )
				{
					Uri.TryCreate( "http://" + applyLink, UriKind.Absolute, out uri );
				}
				if( uri != null )
				{
					// True is returned once the URI has been handed to the device. If opening
					// throws, the error is logged and the method falls through to return false.
					Device.OpenUri( uri );
					return true;
				}
			}
			catch( Exception e )
			{
				Logger.LogError( "BookingView", "OpenApplyLink: " + applyLink, e );
			}

			return false;
		}
	}
}
