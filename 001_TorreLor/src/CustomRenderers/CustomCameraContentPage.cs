/*
 * Hides the navigation bar and hands the outcome of a capture to whoever subscribes to
 * OnPhotoResult: SetPhotoResult sends a successful result with the image bytes and size, while
 * Cancel sends one marked unsuccessful.
 */
using System;

using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	/// <seealso cref="Xamarin.Forms.ContentPage" />
	public class CustomCameraContentPage : ContentPage
	{
		public CustomCameraContentPage()
		{
			NavigationPage.SetHasNavigationBar(this, false);
		}

		public delegate void PhotoResultEventHandler(PhotoResultEventArgs result);
		public event PhotoResultEventHandler OnPhotoResult;

		/// <summary>
		/// Width and height fall back to -1 when they are not passed, and with no subscriber the
		/// call does nothing.
		/// </summary>
		public void SetPhotoResult(byte[] image, int width = -1, int height = -1) => OnPhotoResult?.Invoke(new PhotoResultEventArgs(image, width, height));

		public void Cancel() => OnPhotoResult?.Invoke(new PhotoResultEventArgs());
	}

	public class PhotoResultEventArgs : EventArgs
	{
		public PhotoResultEventArgs() => Success = false;

		public PhotoResultEventArgs(byte[] image, int width, int height)
		{
			Success = true;
			Image = image;
			Width = width;
			Height = height;
		}

		public byte[] Image { get; private set; }

		public int Width { get; private set; }

		public int Height { get; private set; }

		public bool Success { get; private set; }
	}
}
