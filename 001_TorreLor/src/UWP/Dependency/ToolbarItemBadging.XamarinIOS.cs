/*
 * Registers BadgeProvider with the Xamarin.Forms DependencyService for
 * IToolbarItemBadgingProvider; its SetBadge ignores every argument, so badge requests have no
 * effect.
 */
using System.Runtime.CompilerServices;
using Foundation;
using UIKit;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency (typeof (TorreLor.UWP.Dependency.BadgeProvider))]
namespace TorreLor.UWP.Dependency
{
    public class BadgeProvider : IToolbarItemBadgingProvider
    {
        public void SetBadge(Page page, ToolbarItem toolbarItem, string value, Color badgeColor, Color badgeTextColor)
        {
            // no support for iOS
        }
    }
}
