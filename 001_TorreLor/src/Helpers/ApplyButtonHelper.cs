/*
 * Builds an apply button: a white, shadowless frame with a Colors.Maroon border whose only content
 * is the image loaded from twoapply_icon.png. BuildApplyGrid places that frame, with an image
 * height of 30, at cell 0,0 of a padded white grid that fills the width. BuildApplyFrameButton can
 * also be used alone with any image height.
 */
using TorreLor.CustomRenderers;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Helpers
{
    public static class ApplyButtonHelper
    {
        public static Grid BuildApplyGrid()
        {
            var grLayout = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 10,
            };

            var frButton = BuildApplyFrameButton(30);

            grLayout.Children.Add(frButton, 0, 0);
            return grLayout;
        }

        /// <summary>
        /// Only the image takes imageHeight; the frame's HeightRequest stays 30 whatever value is
        /// passed.
        /// </summary>
        public static CustomFrame BuildApplyFrameButton(double imageHeight)
        {
            var frButton = new CustomFrame
            {
                ClassId = "frApplyButton",
                BackgroundColor = Color.White,
                Padding = 10,
                HasShadow = false,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            var imgTwoApply = new Image
            {
                HeightRequest = imageHeight,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center
            };

            imgTwoApply.Source = ImageSource.FromFile("twoapply_icon.png");
            frButton.BorderColor = Colors.Maroon;

            frButton.Content = imgTwoApply;

            return frButton;
        }
    }
}
