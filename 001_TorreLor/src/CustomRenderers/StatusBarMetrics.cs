/*
 * Holds a status bar's height and width as plain settable values.
 */
namespace TorreLor.CustomRenderers
{
    public class StatusBarMetrics
    {       
        public double Height { get; set; }
        public double Width { get; set; }
    }
}
