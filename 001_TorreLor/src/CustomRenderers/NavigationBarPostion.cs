/*
 * Navigation bar placement; unnumbered members take None 0, Bottom 1, Right 2.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
    public enum NavigationBarPostion
    {
        None,
        Bottom,
        Right
    }
}
