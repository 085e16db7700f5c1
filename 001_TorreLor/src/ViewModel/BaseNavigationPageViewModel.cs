/*
 * Base view model for navigation pages. It holds bindable header state (footer menu, back, right
 * and menu buttons, images and texts) and the commands behind them. The constructor stores the
 * page, creates the map-type, menu and back commands, logs the page access, then hides the page's
 * navigation bar. A single private isNavigating flag is shared by the map toggle, menu, back and
 * custom right-button commands, so while one is in progress the others return at once.
 * SetUpRightNavButton and SetUpLeftNavButton configure the header after construction.
 */
using System;
using System.Collections.Generic;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View;
using TorreLor.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TorreLor.ViewModel
{
    public class BaseNavigationPageViewModel : BaseViewModel
    {
        #region Property(s)

        /// <summary>
        /// Must be assigned before SetMapTypeCommand runs; with no map, the toggle's access fails
        /// and is only logged.
        /// </summary>
        public Map map { get; set; }

        public Command SetMapTypeCommand { get; set; }

        /// <summary>
        /// Derived from ActiveFooterMenu through its display string, not stored separately.
        /// </summary>
        public string PageTitle => Enumerations.GetDisplayString(ActiveFooterMenu);

        public BindableObject Page { get; }

        private FooterMenuOption activeFooterMenu;
        public FooterMenuOption ActiveFooterMenu
        {
            get => activeFooterMenu;
            set
            {
                activeFooterMenu = value;
                NotifyPropertyChanged(nameof(ActiveFooterMenu));
            }
        }

        private Command menuClickedCommand;
        public Command MenuClickedCommand
        {
            get => menuClickedCommand;
            set
            {
                menuClickedCommand = value;
                NotifyPropertyChanged(nameof(MenuClickedCommand));
            }
        }

        private Command menuRightButtonCommand;
        public Command MenuRightButtonCommand
        {
            get => menuRightButtonCommand;
            set
            {
                menuRightButtonCommand = value;
                NotifyPropertyChanged(nameof(MenuRightButtonCommand));
            }
        }

        private Command backCommand;
        public Command BackCommand
        {
            get => backCommand;
            set
            {
                backCommand = value;
                NotifyPropertyChanged(nameof(BackCommand));
            }
        }

        /// <summary>
        /// Starts true, so the back arrow shows until a page hides it.
        /// </summary>
        private bool isBackVisible = true;
        public bool IsBackVisible
        {
            get => isBackVisible;
            set
            {
                isBackVisible = value;
                NotifyPropertyChanged(nameof(IsBackVisible));
                // LeftButtonImage is computed from this flag, so its binding must be told to
                // re-read it as well.
                NotifyPropertyChanged(nameof(LeftButtonImage));
            }
        }

        private Command rightButtonCommand;
        public Command RightButtonCommand
        {
            get => rightButtonCommand;
            set
            {
                rightButtonCommand = value;
                NotifyPropertyChanged(nameof(RightButtonCommand));
            }
        }

        private bool isRightButtonVisible;
        public bool IsRightButtonVisible
        {
            get => isRightButtonVisible;
            set
            {
                isRightButtonVisible = value;
                NotifyPropertyChanged(nameof(IsRightButtonVisible));
            }
        }

        /// <summary>
        /// Uses the base property bag, so unlike the field-backed properties here it notifies only
        /// on an actual change.
        /// </summary>
        public bool IsMenuRightButtonVisible
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        private bool isRightButtonTextVisible;
        public bool IsRightButtonTextVisible
        {
            get => isRightButtonTextVisible;
            set
            {
                isRightButtonTextVisible = value;
                NotifyPropertyChanged(nameof(IsRightButtonTextVisible));
            }
        }

        private string rightButtonImage;
        public string RightButtonImage
        {
            get => rightButtonImage;
            set
            {
                rightButtonImage = value;
                NotifyPropertyChanged(nameof(RightButtonImage));
            }
        }

        private string rightButtonText;
        public string RightButtonText
        {
            get => rightButtonText;
            set
            {
                rightButtonText = value;
                NotifyPropertyChanged(nameof(RightButtonText));
            }
        }

        private string menuRightButtonImage;
        public string MenuRightButtonImage
        {
            get => menuRightButtonImage;
            set
            {
                menuRightButtonImage = value;
                NotifyPropertyChanged(nameof(MenuRightButtonImage));
            }
        }

        private string leftButtonImage;
        /// <summary>
        /// Returns the white back-arrow image while the back button is visible, and an empty string
        /// otherwise.
        /// </summary>
        public string LeftButtonImage =>
            IsBackVisible ? "back_arrow_white.png" : "";

        public bool IsAppShellEnabled => NavigationService.IsAppShellEnabled;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// The steps run in this order: commands exist before any binding can use them, and both
        /// page-dependent steps return early when page is null.
        /// </summary>
        public BaseNavigationPageViewModel(BindableObject page)
        {
            Page = page;

            SetMapTypeCommand = new Command(ExecuteSetMapTypeCommand);

            MenuClickedCommand = new Command(ExecuteMenuCommand);

            BackCommand = new Command(ExecuteBackCommand);

            LogPageAccess();

            SetHasNavigationBar();


        }

        #endregion

        /// <summary>
        /// One guard for all header commands on this view model: a second tap, or a different
        /// command, is ignored until the first one finishes.
        /// </summary>
        private bool isNavigating = false;
        private void ExecuteSetMapTypeCommand()
        {
            if (isNavigating)
                return;

            isNavigating = true;

            try
            {
                // Street switches to Hybrid; any other type switches to Street, so for example
                // Satellite becomes Street.
                map.MapType = (map.MapType == MapType.Street) ? MapType.Hybrid : MapType.Street;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);

            }
            finally
            {
                isNavigating = false;
            }
        }

        private async void ExecuteMenuCommand()
        {
            if (isNavigating)
                return;

            isNavigating = true;

            try
            {
                await NavigationService.NavigateTo(new MenuPage(), animated: true);
                // Keeps the flag set for a further second after navigation completes, so taps
                // during the page transition are ignored.
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                isNavigating = false;
            }
        }

        private async void ExecuteBackCommand()
        {
            if (isNavigating)
                return;

            isNavigating = true;

            try
            {
                await NavigationService.NavigateBack(animated: true);
                // The same one-second hold as the menu command, applied after going back.
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                isNavigating = false;
            }
        }

        #region Public Method(s)

        /// <summary>
        /// Replaces the right-button command with a wrapper around execute, then sets its image and
        /// makes the button visible.
        /// </summary>
        public void SetUpRightNavButton(Action execute, string source)
        {
            RightButtonCommand = new Command(() =>
            {
                try
                {
                    // Skips execute while another header command holds the shared flag.
                    if (isNavigating)
                        return;

                    execute();

                    isNavigating = false;
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, and nothing is rethrown to the
                    // command.
                    Logger.LogError(nameof(BaseNavigationPageViewModel), "RightButtonCommand", ex.Message);
                }
            });
            RightButtonImage = source;
            IsRightButtonVisible = true;
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// Can only hide the back button: passing false leaves IsBackVisible as it was, so a hidden
        /// button stays hidden.
        /// </summary>
        public void SetUpLeftNavButton(bool hideButton)
        {
            if (hideButton)
            {
                IsBackVisible = false;
            }
        }
        #endregion

        #region Private Method(s)

        /// <summary>
        /// Uses the page's runtime type name as the event name, so a SearchPage logs "SearchPage".
        /// An empty string stands in for a null mobile number. Errors are logged instead of thrown,
        /// so a logging failure cannot break construction.
        /// </summary>
        private void LogPageAccess()
        {
            try
            {
                if (Page == null)
                    return;

                string pageText = Page.GetType().Name;
                if (pageText == null)
                    return;

                App.FacebookLogEvent(pageText);

                LoggerService.TrackEvent(
                    pageText,
                    new Dictionary<string, string>
                    {
                        { "Mobile", App.User.Mobile ?? string.Empty }
                    });
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Hides the navigation bar for this page when it is hosted in a NavigationPage; this is
        /// skipped when page is null.
        /// </summary>
        private void SetHasNavigationBar()
        {
            try
            {
                if (Page == null)
                    return;

                NavigationPage
                    .SetHasNavigationBar(
                        Page,
                        false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        #endregion
    }
}
