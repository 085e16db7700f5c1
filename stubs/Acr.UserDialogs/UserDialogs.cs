// Stand-in for the Acr.UserDialogs package (not served here): only the members the app calls.
// A toast is reported as one line ("toast <message>") through MessagingCenter; alerts, confirms and
// action sheets are shown through Xamarin.Forms' own DisplayAlert/DisplayActionSheet on the page the
// person sees, and return the person's answer.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum ToastPosition
    {
        Top,
        Bottom
    }

    /// <summary>An action button on a toast. The app only passes it through.</summary>
    public class ToastAction
    {
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        internal string Message { get; }

        internal int DurationMilliseconds { get; private set; } = 2500;

        internal System.Drawing.Color? MessageTextColor { get; private set; }

        internal System.Drawing.Color? BackgroundColor { get; private set; }

        public ToastPosition Position { get; set; } = ToastPosition.Bottom;

        public ToastAction Action { get; set; }

        public ToastConfig SetDuration(int milliseconds)
        {
            DurationMilliseconds = milliseconds;
            return this;
        }

        public ToastConfig SetMessageTextColor(System.Drawing.Color color)
        {
            MessageTextColor = color;
            return this;
        }

        public ToastConfig SetBackgroundColor(System.Drawing.Color color)
        {
            BackgroundColor = color;
            return this;
        }
    }

    public sealed class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        private UserDialogs()
        {
        }

        public void Toast(ToastConfig config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            MessagingCenter.Send<object, string>(this, "StandIn", "toast " + config.Message);
        }

        public Task AlertAsync(string message, string title, string okText)
        {
            return Device.InvokeOnMainThreadAsync(() => TopPage().DisplayAlert(title, message, okText));
        }

        public Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText)
        {
            return Device.InvokeOnMainThreadAsync(() => TopPage().DisplayAlert(title, message, okText, cancelText));
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken, params string[] buttons)
        {
            return Device.InvokeOnMainThreadAsync(() => TopPage().DisplayActionSheet(title, cancel, destructive, buttons ?? new string[0]));
        }

        /// <summary>
        /// The page the person sees: the top modal page if any, else the main page, then down
        /// through navigation, flyout, tabbed and shell containers to their current page.
        /// </summary>
        private static Page TopPage()
        {
            var page = Application.Current?.MainPage
                ?? throw new InvalidOperationException("No application page is showing, so no dialog can be shown.");

            var modalStack = page.Navigation.ModalStack;
            if (modalStack.Count > 0)
            {
                page = modalStack.Last();
            }

            while (true)
            {
                Page inner = null;
                switch (page)
                {
                    case NavigationPage navigationPage:
                        inner = navigationPage.CurrentPage;
                        break;
                    case FlyoutPage flyoutPage: // also MasterDetailPage
                        inner = flyoutPage.Detail;
                        break;
                    case TabbedPage tabbedPage:
                        inner = tabbedPage.CurrentPage;
                        break;
                    case Shell shell:
                        inner = shell.CurrentPage;
                        break;
                }

                if (inner == null || inner == page)
                {
                    return page;
                }

                page = inner;
            }
        }
    }
}
