/*
 * Android implementation of the shared device-information service, registered with the
 * Xamarin.Forms dependency service. It reports the app's version name from the package manager,
 * the navigation bar's side and size in density-independent units, and the status bar height in
 * pixels. The navigation bar metrics come from comparing the display's usable size with its real
 * size. Errors in either metrics method are logged, and a default or partly filled result is
 * returned.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using System;
using Android.Content.PM;
using Application = Android.App.Application;


[assembly: Xamarin.Forms.Dependency(typeof(DeviceInformation))]
namespace TorreLor.Droid.CustomRenderers
{
    /// <summary>
    /// This class is the implementation of NativeDeviceInformation for the platform Android
    /// </summary>
    public class DeviceInformation : NativeDeviceInformation
    {
        /// <summary>
        /// Holds the last status bar result and is replaced on each GetStatusBarMetrics call;
        /// GetNavigationBarMetrics uses its own local of the same name instead.
        /// </summary>
        StatusBarMetrics bar;

        public string GetDeviceVersion()
        {
            Context context = Application.Context;
            // Flag 0 asks for basic package info only; VersionName is the version name string from
            // the manifest.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public NavigationBarMetrics GetNavigationBarMetrics()
        {
            NavigationBarMetrics bar = new NavigationBarMetrics();

            try
            {
                IWindowManager windowManager =
                    Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

                DisplayMetrics realMetrics = new DisplayMetrics();
                windowManager.DefaultDisplay.GetMetrics(realMetrics);

                Point size = new Point();
                // GetSize gives the area available to the app, which excludes the navigation bar,
                // while GetRealSize below gives the whole display.
                windowManager.DefaultDisplay.GetSize(size);

                Point realSize = new Point();

                // GetRealSize is used only from API 17. Below that, realSize is filled from the
                // system's navigation bar height and width dimension resources.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 17)
                {
                    windowManager.DefaultDisplay.GetRealSize(realSize);
                }
                else
                {
                    Resources resources = Application.Context.Resources;
                    int orientationValue = 0;

                    orientationValue = resources.GetIdentifier("navigation_bar_height", "dimen", "android");
                    if (orientationValue > 0)
                    {
                        realSize.Y = resources.GetDimensionPixelSize(orientationValue);
                    }
                    orientationValue = resources.GetIdentifier("navigation_bar_width", "dimen", "android");
                    if (orientationValue > 0)
                    {
                        realSize.X = resources.GetDimensionPixelSize(orientationValue);
                    }
                    orientationValue = resources.GetIdentifier("status_bar_height", "dimen", "android");
                    if (orientationValue > 0)
                    {
                        int result = resources.GetDimensionPixelSize(orientationValue);
                    }
                }

                // A gap in width puts the bar on the right: a real width of 2340 against 2208
                // usable at density 3 gives a Width of 44. If neither dimension differs, Position
                // and both sizes keep their defaults.
                if (size.X < realSize.X)
                {
                    bar.Position = NavigationBarPostion.Right;
                    bar.Height = size.Y / realMetrics.Density;
                    bar.Width = (realSize.X - size.X) / realMetrics.Density;
                }
                else if (size.Y < realSize.Y)
                {
                    bar.Position = NavigationBarPostion.Bottom;
                    // A gap in height puts the bar at the bottom: a real height of 2340 against
                    // 2208 usable at density 3 gives a Height of 44.
                    bar.Height = (realSize.Y - size.Y) / realMetrics.Density;
                    bar.Width = size.X / realMetrics.Density;
                }
            }
            catch (Exception e)
            {
                global::Android.Util.Log.Error("TenantApp - GetNavigationBarMetrics() Android", e.Message);
            }
            return bar;
        }

        public StatusBarMetrics GetStatusBarMetrics()
        {
            try
            {
                Resources resources = Application.Context.Resources;
                // A new instance is made on each call. If the line above throws, the catch returns
                // the previous call's result, or null on the first call.
                bar = new StatusBarMetrics();

                int orientationValue = 0;

                //// Get StatusBar Height
                orientationValue = resources.GetIdentifier("status_bar_height", "dimen", "android");
                if (orientationValue > 0)
                {
                    // This height stays in pixels, unlike the navigation bar values, which are
                    // divided by density.
                    bar.Height = resources.GetDimensionPixelSize(orientationValue);
                }

                return bar;
            }
            catch (Exception e)
            {
                global::Android.Util.Log.Error("TenantApp", "GetStatusBarMetrics", e.Message);
                return bar;
            }

        }
    }
}
