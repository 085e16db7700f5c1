/*
 * Overlay that shows a view inside a frame. The frame slides up over a background that fades to
 * half opacity. ShowComplete can later cross-fade the frame to a different view, and Hide makes
 * the overlay invisible.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProcessingView : ContentView
	{
		public ProcessingView()
		{
			InitializeComponent();
        }

		public void ShowProcessing(Xamarin.Forms.View processingView)
        {
            frContent.Content = processingView;
			IsVisible = true;
			ShowPopupAnimation();
        }

		public void ShowComplete(Xamarin.Forms.View completeView)
        {
			IsVisible = true;
			
			// Fades the current content out over 200 ms in 16 ms steps. The finished callback then
			// swaps in completeView and fades it in over the same timing.
			new Animation((a) => frContent.Content.Opacity = a, 1, 0).Commit(this, "HideCurrentView", 16, 200, Easing.Linear, (d, f) => {
				frContent.Content = completeView;
				new Animation((a) => frContent.Content.Opacity = a, 0, 1).Commit(this, "ShowView", 16, 200, Easing.Linear, null);
			});
			
		}

		public void Hide()
		{
			IsVisible = false;
		}

		private void ShowPopupAnimation()
        {
			new Animation(a => slBackground.Opacity = a, 0, 0.5).Commit(this, "ShowBackground", 16, 200, Easing.Linear);

			// Starting the frame at the background's height and animating to 0 makes it slide up
			// from below.
			double height = slBackground.Height;
			frContent.TranslationY = height;
			new Animation(a => frContent.TranslationY = a, height, 0).Commit(this, "ShowPopUp", 16, 200, Easing.Linear);
        }
	}
}
