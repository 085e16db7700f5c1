/*
 * Holds the title, description and image URL of one feature item; each string starts empty rather
 * than null.
 */
using Xamarin.Forms;

namespace TorreLor.Model
{
    public class FeatureModel
    {
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public string ImageURL { get; set; } = "";
    }
}
