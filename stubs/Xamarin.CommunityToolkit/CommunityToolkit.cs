// Stand-in for the Xamarin.CommunityToolkit package (not served here): only the members the app calls
// or names in XAML: XCT.Init(), the InvertedBoolConverter (also under the toolkit's XAML namespace
// URI), and the namespaces the app imports.
using System;
using System.Globalization;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>
        /// Calling it loads this assembly, so the toolkit's XAML namespace is known before a page
        /// that uses it is parsed. There is nothing else to set up.
        /// </summary>
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>true becomes false and false becomes true, both ways; anything that is not a bool counts as false.</summary>
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>The app imports this namespace without using anything from it.</summary>
    internal static class ExtensionsNamespace
    {
    }
}
