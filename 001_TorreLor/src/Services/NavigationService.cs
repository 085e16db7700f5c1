/*
 * Routes the app between pages through one static API: each page method builds a page and either
 * pushes it, replaces the stack root with it, or, when IsAppShellEnabled is true, goes to a Shell
 * route string instead. Since that property returns false, calls reach the navigation stack of
 * Application.Current.MainPage. Every entry point catches exceptions and hands them to
 * LoggerService.TrackError, so awaited navigation never throws to callers. Root replacement runs
 * on the main thread by inserting the new page under the current root and then popping everything
 * above it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Extensions;
using Xamarin.Forms;

namespace TorreLor.Services
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/shell/flyout?toc=/xamarin/xamarin-forms/toc.json&bc=/xamarin/xamarin-forms/breadcrumb/toc.json
    /// </summary>
    public static class NavigationService
    {
        public const string CertificateOfTitle = "SeeContract";

        public static bool IsAppShellEnabled => false;

        /// <summary>
        /// Read again on every access, so after MainPage is replaced this refers to the new page's
        /// stack.
        /// </summary>
        public static INavigation Navigation => Application.Current.MainPage.Navigation;

        #region Generic
        /// <summary>
        /// Failures are logged and swallowed, so the returned task always completes normally and
        /// callers cannot tell whether the push happened. shouldClearStack leaves only the root
        /// below the new page; shouldCloseCurrent removes the page it was opened from.
        /// </summary>
        public static async Task NavigateTo(Page page, bool animated = true, bool shouldCloseCurrent = false, bool shouldClearStack = false)
        {
            try
            {
                // The snapshot is taken before the push, so the page being opened is never among
                // the pages removed below. Example: with [A,B,C], pushing D and clearing leaves
                // [A,D]; closing the current page instead leaves [A,B,D].
                var stack = Navigation.NavigationStack.ToList();
                await Navigation.PushAsync(page, animated);
                if (shouldClearStack)
                    stack.Skip(1).ToList().ForEach(Navigation.RemovePage);
                else if (shouldCloseCurrent && stack.Count > 1)
                    Navigation.RemovePage(stack.Last());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public static async Task NavigateBack(bool animated = true)
        {
            try
            {
                await Navigation.PopAsync(animated);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public static async Task NavigateToRoot()
        {
            try
            {
                await Navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        #endregion

        #region Preferences
        public static async Task NavigateToPreferencesPage(bool reloadUser = true)
        {
            try
            {
                // The outer catch covers exceptions from the page constructor, which run before
                // NavigateTo's own handler is entered.
                await NavigateTo(new View.PreferencesPage(reloadUser));
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        #endregion

        #region Sort
        public static async Task NavigateToPropertyListSortPage()
        {
            try
            {
                await NavigateTo(new View.Search.PropertyListSortPage());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        #endregion

        #region Property
        public static async Task NavigateToPropertyListPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//PropertyListPage");
            }
            else
            {
                // CheckRootType matches the exact type only, so a subclass of PropertyListPage at
                // the root still gets replaced.
                if (CheckRootType(typeof(View.PropertyListPage)))
                {
                    // Reuses the list page already at the root, keeping its state, instead of
                    // building a new one.
                    await NavigateToRoot();
                }
                else
                {
                    await NavigateToRoot(new View.PropertyListPage());
                }
            }
        }
        #endregion

        #region Login
        public static async Task NavigateToLoginPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//LoginPage");
            }
            else
            {
                // The login page becomes the only page on the stack, so Back cannot return to
                // pages opened before logout.
                await NavigateToRoot(new View.LoginPage());
            }
        }
        #endregion

        #region UpdateVersion
        public static async Task NavigateToUpdateVersionPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//UpdateVersionPage");
            }
            else
            {
                await NavigateToRoot(new View.UpdateVersionPage());
            }
        }
        #endregion

        #region Application
        public static async Task NavigateToApplicationListPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//ApplicationListPage");
            }
            else
            {
                await NavigateToRoot(new View.ApplicationListPage());
            }
        }
        #endregion

        #region SignInRequired
        public static async Task NavigateToSignInRequiredActivityPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//SignInRequiredActivityPage");
            }
            else
            {
                await NavigateToRoot(new View.SignInRequiredActivityPage());
            }
        }

        public static async Task NavigateToSignInRequiredInspectionsPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//SignInRequiredInspectionsPage");
            }
            else
            {
                await NavigateToRoot(new View.SignInRequiredInspectionsPage());
            }
        }

        public static async Task NavigateToSignInRequiredApplicationsPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//SignInRequiredApplicationsPage");
            }
            else
            {
                await NavigateToRoot(new View.SignInRequiredApplicationsPage());
            }
        }

        public static async Task NavigateToSignInRequiredMoveMeInPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//SignInRequiredMoveMeInPage");
            }
            else
            {
                await NavigateToRoot(new View.SignInRequiredMoveMeInPage());
            }
        }

        public static async Task NavigateToSignInRequiredMoveInPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//SignInRequiredMoveInPage");
            }
            else
            {
                await NavigateToRoot(new View.SignInRequiredMoveInPage());
            }
        }
        #endregion

        #region Activity
        public static async Task NavigateToActivityListPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//ActivityListPage");
            }
            else
            {
                await NavigateToRoot(new View.ActivityListPage());
            }
        }
        #endregion

        #region Inspection
        public static async Task NavigateToInspectionListPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//InspectionListPage");
            }
            else
            {
                await NavigateToRoot(new View.InspectionListPage());
            }
        }

        public static async Task NavigateToInspectionListEnquiriesPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//InspectionListEnquiriesPage");
            }
            else
            {
                await NavigateToRoot(new View.InspectionListEnquiriesPage());
            }
        }
        #endregion

        #region MoveMeIn
        public static async Task NavigateToMoveMeInPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//MoveMeInPage");
            }
            else
            {
                await NavigateToRoot(new View.MoveMeInPage());
            }
        }
        #endregion

        #region MoveIn
        public static async Task NavigateToMoveInPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//MoveInPage");
            }
            else
            {
                // No property is chosen at this entry point, so the move-in data names none and
                // every other activity is listed.
                await NavigateToRoot(new View.MoveIn.MoveInActivityPage(new Model.MoveInData()));
            }
        }
        #endregion

        public static async Task NavigateToMenuPage()
        {
            if (IsAppShellEnabled)
            {
                await NavigateTo("//MenuPage");
            }
            else
            {
                // Unlike the other entry points this pushes on top of the current stack, so Back
                // returns to the page it was opened from.
                await NavigateTo(new View.MenuPage(), animated: true);
            }
        }

        /// <summary>
        /// This overload skips the IsAppShellEnabled check and always replaces the stack root,
        /// passing the date to the list page.
        /// </summary>
        public static async Task NavigateToInspectionListPage(DateTime selectedDate)
        {
            await NavigateToRoot(new View.InspectionListPage(selectedDate));
        }

        /// <summary>
        /// Shell-route variant; a route starting with "//" is treated by Shell as absolute.
        /// </summary>
        async static Task NavigateTo(string page)
        {
            try
            {
                await Shell.Current.GoToAsync(page);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Marshals the stack change onto the UI thread so callers on any thread can use it.
        /// Failures inside the delegate are already logged by NavigateToRootOnMainThread.
        /// </summary>
        async static Task NavigateToRoot(Page page)
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await NavigateToRootOnMainThread(page);
                });
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        async static Task NavigateToRootOnMainThread(Page page)
        {
            try
            {
                // The root is read before inserting, so it is the old root that the new page goes
                // under.
                var root = RootPage();
                if (page != null && root != null)
                {
                    // After the insert the new page is index 0, so the pop below removes the old
                    // root too. Example: [A,B] becomes [P,A,B], then [P].
                    Navigation.InsertPageBefore(page, root);
                }

                // Not animated, so the swap does not show the intermediate pages sliding away.
                // With a null page or an empty stack this only pops to the existing root.
                await Navigation.PopToRootAsync(false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        static string GetTabBarPageRoot(string pageName)
        {
            string pageRoot = GetTabBarPageRoot();

            return $"{pageRoot}/{pageName}";
        }

        /// <summary>
        /// Builds "{country}_{userType}_TabBarPage"; the Country enum is formatted by name, or as
        /// its number when the stored value matches no member, such as the unset default of -1.
        /// </summary>
        static string GetTabBarPageRoot()
        {
            var country = PreferencesService.Country;
            string userType = App.User.IsGuestUser() ? "GuestUser" : "LoggedUser";

            return $"{country}_{userType}_TabBarPage";
        }

        static bool CheckRootType(Type type)
        {
            // Returns false when the stack is empty rather than throwing.
            return RootPage()?.GetType()?.Equals(type) ?? false;
        }

        static Page RootPage()
        {
            // The first entry of NavigationStack is the root page; null on an empty stack.
            return Navigation?.NavigationStack?.FirstOrDefault();
        }
    }
}
