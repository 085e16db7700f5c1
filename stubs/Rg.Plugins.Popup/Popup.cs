// Stand-in for the Rg.Plugins.Popup package (not served here): only the members the app calls or
// names in XAML. PopupNavigation keeps a real stack of popup pages; a pushed popup is parented to the
// application (so its resources and bindings resolve) and appears, a popped one disappears and is
// unparented. The text host reads PopupStack to draw the top popup over the current page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public sealed class PopupNavigation
    {
        private readonly object gate = new object();
        private readonly List<PopupPage> stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        private PopupNavigation()
        {
        }

        /// <summary>The open popups, bottom first; the last is the one on top.</summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (gate) return stack.ToList();
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            return Device.InvokeOnMainThreadAsync(() =>
            {
                lock (gate)
                {
                    if (stack.Contains(page)) throw new InvalidOperationException("This popup is already open.");
                    stack.Add(page);
                }

                page.Parent = Application.Current;
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                PopupPage page;
                lock (gate)
                {
                    if (stack.Count == 0) throw new InvalidOperationException("No popup is open.");
                    page = stack[stack.Count - 1];
                    stack.RemoveAt(stack.Count - 1);
                }

                page.SendDisappearing();
                page.Parent = null;
            });
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>The app imports this namespace without using anything from it.</summary>
    internal static class ExtensionsNamespace
    {
    }
}
