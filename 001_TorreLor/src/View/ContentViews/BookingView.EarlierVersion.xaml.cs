/*
 * Code-behind for a view listing prequalification questions. When the finish button is tapped, it
 * checks every question for an answer. If any is blank, it shows an alert on an ancestor page;
 * otherwise it calls UpdateRemote. Errors in the handlers are sent to Tracker and not rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorreLor.Helpers;
using TorreLor.Model;
using TorreLor.Services;
using Plugin.Calendars;
// Bibliotecas Essentials 
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]




	public partial class BookingView : ContentView
	{

			//constructor
			public BookingView()
			{
				InitializeComponent();

			}

			private async void PrequalList_ItemTapped(object sender, ItemTappedEventArgs e)
			{
				try
				{
					if (sender == null)
						return;

					if (e.Item == null)
						return;

				}
				catch (Exception error)
				{
					Tracker.TrackError(error);
				}
			}

			private async void PrequalFinishedButton_Clicked(object sender, EventArgs e)
			{
				try
				{
					// Once any question's Answer is blank, this flag stays true; the loop still
					// visits every item. With three questions and the second blank, the alert is
					// shown.
					bool foundEmptyAnswer = false;
					// verify that all questions were answered
					for (int i = 0; i < ((IList)PrequalList.ItemsSource).Count; i++)
					{
						// cast the object into a prequal question
						PrequalQuestion question = ((IList)PrequalList.ItemsSource)[i] as PrequalQuestion;

						// if answer column is empty then
						if (string.IsNullOrWhiteSpace(question.Answer))
						{
							foundEmptyAnswer = true;
						}
					}

					if (foundEmptyAnswer)
					{
						var message = "Please answer all questions.";

						// The alert runs on the main thread. The page is found five Parent levels
						// up; at another depth, the cast throws and the catch tracks it.
						Device.BeginInvokeOnMainThread(() =>
						{
							((BasePage)this.Parent.Parent.Parent.Parent.Parent).MyContentPage.DisplayAlert("Oops!",
								message, "Ok");
						});

						// Returning here keeps UpdateRemote from running while any answer is
						// blank.
						return;
					}

					// loop throug the questions and update the remote question
					UpdateRemote();

				}
				catch (Exception error)
				{
					Tracker.TrackError(error);
				}
			}

		}
	}
