/*
 * Holds a navigation bar's position, width and height as plain settable values.
 */
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
    public class NavigationBarMetrics
    {
        public NavigationBarPostion Position { get; set; }   
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
