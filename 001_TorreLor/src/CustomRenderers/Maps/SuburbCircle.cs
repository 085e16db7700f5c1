/*
 * Describes a map circle by its center Position, radius, and fill and border colors, with
 * IsDrawing starting false.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TorreLor.CustomRenderers.Maps
{
    public partial class SuburbCircle
    {
        /// <summary>
        /// CenterLatitude and CenterLongitude are not derived from Position here; they stay 0 until
        /// set.
        /// </summary>
        public SuburbCircle(Position position, double radius, Color fillColor, Color borderColor)
        {
            Position = position;
            Radius = radius;
            FillColor = fillColor;
            BorderColor = borderColor;
            IsDrawing = false;
        }

        public Position Position { get; set; }
        public double Radius { get; set; }
        public bool IsDrawing { get; set; }
        public double CenterLatitude { get; set; }
        public double CenterLongitude { get; set; }
    }
}
