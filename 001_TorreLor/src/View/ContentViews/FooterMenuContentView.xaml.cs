/*
 * A footer tab bar control in which the bindable ActiveFooterMenu value marks the current tab, and
 * each change of that value enlarges the matching tab and gives it a filled icon and a
 * primary-color label. The constructor sets the view model, attaches one tap handler per tab and
 * shows or hides tabs according to the stored country. Each tap handler ignores taps on the tab
 * that is already active. Where a sign-in-required page exists, guest users are sent there instead
 * of the real page. Exceptions are logged inside the handler rather than escaping the async
 * command.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.ContentViews;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Xamanimation;

namespace TorreLor.View.ContentViews
{
	public partial class FooterMenuContentView : ContentView
	{
		/// <summary>
		/// The default is None, which matches no case in AddSelectedStyle, so no tab is highlighted
		/// until a page sets a value. The callback runs only when the value actually changes.
		/// </summary>
		public static BindableProperty ActiveFooterMenuProperty =
			BindableProperty.Create(
				"ActiveFooterMenu",
				typeof(FooterMenuOption),
				typeof(FooterMenuContentView),
				FooterMenuOption.None,
				BindingMode.OneWay,
				null,
				OnActivePageChanged);
		public FooterMenuOption ActiveFooterMenu
		{
			set { SetValue(ActiveFooterMenuProperty, value); }
			get { return (FooterMenuOption)GetValue(ActiveFooterMenuProperty); }
		}
		public FooterMenuContentView()
		{
			InitializeComponent();
			BindingContext = new FooterMenuContentViewViewModel();
			AddTapGestures();
			SelcetFooterByCountry();
		}
		static void OnActivePageChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as FooterMenuContentView).AddSelectedStyle();
		}
		/// <summary>
		/// Puts every tab container back to scale 1 so that only the tab enlarged next stands out
		/// at 1.2.
		/// </summary>
		void SetNormalTabState()
		{
			alActivity.Scale = 1;
			alSearch.Scale = 1;
			alInspections.Scale = 1;
			alApplications.Scale = 1;
			alMoveMeIn.Scale = 1;
			alPreferences.Scale = 1;
			alMoveIn.Scale = 1;
		}
		void AddSelectedStyle()
		{
			// Resetting scales before the switch makes a tab enlarged for an earlier value shrink
			// back when another tab becomes active.
			SetNormalTabState();
			switch (ActiveFooterMenu)
			{
				case FooterMenuOption.Activity:
					// Unlike the other tabs, the Activity icon comes from an application resource
					// key rather than a literal file name.
					imgActivity.Source = Application.Current.Resources["ActivityIconFilled"].ToString();
					lblActivity.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
					// ScaleTo animates from the scale just reset to 1 up to 1.2. It is not
					// awaited, so the method returns while the animation is still running.
					alActivity.ScaleTo(1.2);
					break;
				case FooterMenuOption.Search:
					imgPropertySearch.Source = "search_icon_filled.png";
					lblPropertySearch.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
					alSearch.ScaleTo(1.2);
					break;
				case FooterMenuOption.Inspections:
					imgInspections.Source = "inspections_icon_filled.png";
					lblInspections.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
					alInspections.ScaleTo(1.2);
					break;
				case FooterMenuOption.Applications:
					imgApplications.Source = "applications_icon_filled.png";
					lblApplications.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
					alApplications.ScaleTo(1.2);
					break;
				case FooterMenuOption.MoveMeIn:
					imgMoveMeIn.Source = "mmi_icon_filled.png";
					lblMoveMeIn.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
					alMoveMeIn.ScaleTo(1.2);
					break;
				case FooterMenuOption.MoveIn:
					imgMoveIn.Source = "move_in_icon_filled.png";
					lblMoveIn.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
					alMoveIn.ScaleTo(1.2);
					break;
				case FooterMenuOption.Preferences:
					imgPreferences.Source = "SettingsIcon.png";
					lblPreferences.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
					alPreferences.ScaleTo(1.2);
					break;
			}
		}
		/// <summary>
		/// With Default, MoveMeIn and Applications are shown and MoveIn and Preferences are hidden.
		/// Scotland reverses that, and NewZealand shows only Preferences of these four. Any other
		/// country leaves the XAML visibility as it is, and Activity, Search and Inspections are
		/// never changed. Because this runs only in the constructor, a later country change is not
		/// reflected on an existing view.
		/// </summary>
		private void SelcetFooterByCountry()
		{
			if (PreferencesService.Country == Country.Default)
			{
				alMoveMeIn.IsVisible = true;
				alApplications.IsVisible = true;
				alMoveIn.IsVisible = false;
				alPreferences.IsVisible = false;
			}
			else if (PreferencesService.Country == Country.Scotland)
			{
				alMoveMeIn.IsVisible = false;
				alApplications.IsVisible = false;
				alMoveIn.IsVisible = true;
				alPreferences.IsVisible = true;
			}
			else if (PreferencesService.Country == Country.NewZealand)
			{
				alMoveMeIn.IsVisible = false;
				alApplications.IsVisible = false;
				alMoveIn.IsVisible = false;
				alPreferences.IsVisible = true;
			}
		}
		void AddTapGestures()
		{
			// Each Command wraps an async lambda whose task nobody awaits, so navigation
			// exceptions are caught inside the lambda.
			alActivity.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
			{
				try
				{
					// Returning early on the active tab avoids navigating to the page that is
					// already shown.
					if (ActiveFooterMenu == FooterMenuOption.Activity) return;
					if (App.User.IsGuestUser())
					{
						await NavigationService.NavigateToSignInRequiredActivityPage();
					}
					else
					{
						await NavigationService.NavigateToActivityListPage();
					}
				}
				catch (Exception _ex)
				{
					LoggerService.TrackError(_ex);
				}
			}) });
			alSearch.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
			{
				try
				{
					if (ActiveFooterMenu == FooterMenuOption.Search) return;
					// Search has no guest check, and its jump animation starts only after
					// navigation completes.
					await NavigationService.NavigateToPropertyListPage();
					await imgPropertySearch.Animate(new JumpAnimation());
				}
				catch (Exception _ex)
				{
					LoggerService.TrackError(_ex);
				}
			}) });
			alInspections.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
			{
				try
				{
					if (ActiveFooterMenu == FooterMenuOption.Inspections) return;
					if (App.User.IsGuestUser())
					{
						await NavigationService.NavigateToSignInRequiredInspectionsPage();
					}
					else
					{
						await NavigationService.NavigateToInspectionListPage();
					}
				}
				catch (Exception _ex)
				{
					LoggerService.TrackError(_ex);
				}
			}) });
			alApplications.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
			{
				try
				{
					if (ActiveFooterMenu == FooterMenuOption.Applications) return;
					if (App.User.IsGuestUser())
					{
						await NavigationService.NavigateToSignInRequiredApplicationsPage();
					}
					else
					{
						await NavigationService.NavigateToApplicationListPage();
					}
				}
				catch (Exception _ex)
				{
					LoggerService.TrackError(_ex);
				}
			}) });
			alMoveMeIn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
			{
				try
				{
					if (ActiveFooterMenu == FooterMenuOption.MoveMeIn) return;
					if (App.User.IsGuestUser())
					{
						await NavigationService.NavigateToSignInRequiredMoveMeInPage();
					}
					else
					{
						await NavigationService.NavigateToMoveMeInPage();
					}
				}
				catch (Exception _ex)
				{
					LoggerService.TrackError(_ex);
				}
			}) });
			alMoveIn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
			{
				try
				{
					if (ActiveFooterMenu == FooterMenuOption.MoveIn) return;
					if (App.User.IsGuestUser())
					{
						await NavigationService.NavigateToSignInRequiredMoveInPage();
					}
					else
					{
						await NavigationService.NavigateToMoveInPage();
					}
				}
				catch (Exception _ex)
				{
					LoggerService.TrackError(_ex);
				}
			}) });
			// The Preferences tab delegates to a separate method that adds tap blocking and its
			// own error handling.
			alPreferences.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
			{
				await ExecutePreferencesCommand();
			})
			});
		}

		private async Task ExecutePreferencesCommand()
		{
			try
			{
				// Disabling the tab blocks repeated taps while navigation is awaited. The finally
				// block re-enables it on every path, including the early return and an exception.
				alPreferences.IsEnabled = false;
				// The braced block after this return is a plain block, not an else, and it runs
				// only when Preferences is not the active tab.
				if (ActiveFooterMenu == FooterMenuOption.Preferences) return;
				{
					await NavigationService.NavigateToPreferencesPage(true);
				}
			}
			catch (Exception ex)
			{
				// This path logs through Logger.LogError with the class and method names, whereas
				// the other tabs use LoggerService.TrackError.
				Logger.LogError(nameof(FooterMenuContentView), "ExecutePreferenceCommand", ex);
				return;
			}
			finally
			{
				alPreferences.IsEnabled = true;
			}
		}
	}
}
