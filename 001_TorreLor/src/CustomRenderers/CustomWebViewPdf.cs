using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	/// <summary>
	/// Custom view that handles all custom PDF rendering Settings
	/// </summary>
	/// <seealso cref="Xamarin.Forms.WebView" />
	public class CustomWebViewPdf : WebView
	{
		public CustomWebViewPdf()
		{
		}

		/// <summary>
		/// Uri is a plain string, kept apart from WebView.Source, and is null until set.
		/// </summary>
		public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(CustomWebViewPdf), null);

		public string Uri
		{
			get => (string)GetValue(UriProperty);
			set => SetValue(UriProperty, value);
		}
	}
}
