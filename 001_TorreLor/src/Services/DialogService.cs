/*
 * Static wrappers over Acr.UserDialogs for toasts, alerts, yes/no confirms and action sheets, with
 * shared default button text.
 */
using Acr.UserDialogs;
using System.Threading.Tasks;
using Xamarin.Forms;
using IC_Drawing = System.Drawing;
using TorreLor.Model;

namespace TorreLor.Services
{
    public static class DialogService
    {
        private const string ok = "Ok";
        private const string cancel = "Cancel";

        /// <summary>
        /// Duration is in milliseconds (5000 by default). Every toast gets white text on a
        /// background resolved by Colors.GetDynamicResource from Colors.Orange and the
        /// "SecondaryColor" key.
        /// </summary>
        public static void ShowToast(string message, int duration = 5000, ToastAction toastAction = null, ToastPosition position = ToastPosition.Bottom)
        {
            var toastConfig = new ToastConfig(message);
            toastConfig.SetDuration(duration);
            toastConfig.Position = position;

            if (toastAction != null)
            {
                toastConfig.Action = toastAction;
            }

            toastConfig.SetMessageTextColor(IC_Drawing.Color.White);
            toastConfig.SetBackgroundColor((IC_Drawing.Color)Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"));

            UserDialogs.Instance.Toast(toastConfig);
        }

        public static Task DisplayAlert(string title, string message, string okText = ok)
        {
            return UserDialogs.Instance.AlertAsync(message, title, okText);
        }

        public static Task<bool> DisplayConfirm(string title, string message, string okText = ok, string cancelText = cancel)
        {
            // Yields true when the okText button is pressed.
            return UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText);
        }

        /// <summary>
        /// Adds "Cancel" as the cancel button and no destructive button; the task yields the text
        /// of the chosen button, which lets callers detect a cancel.
        /// </summary>
        public static Task<string> DisplayActionSheet(string title, params string[] buttons)
        {
            return UserDialogs.Instance.ActionSheetAsync(title, cancel, null, null, buttons);
        }
    }
}
