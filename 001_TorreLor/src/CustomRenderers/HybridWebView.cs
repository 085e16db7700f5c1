/*
 * Stores a Source URI and a CanGoBack flag and turns calls into events: GoBack raises
 * GoBackRequested, StartNavigation raises Navigating and FinishNavigation raises Navigated. It
 * loads nothing itself, so any page loading must come from code that calls these methods or
 * handles the events.
 */
using System;

using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	/// <summary>
	/// Cross platform hybrid web view
	/// </summary>
	/// <seealso cref="Xamarin.Forms.View" />
	public class HybridWebView : Xamarin.Forms.View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(Uri), typeof(HybridWebView), default(Uri));
		public static readonly BindableProperty CanGoBackProperty = BindableProperty.Create(nameof(CanGoBack), typeof(bool), typeof(HybridWebView), false);

		public event EventHandler GoBackRequested;
		public event EventHandler<WebNavigatingEventArgs> Navigating;
		public event EventHandler<WebNavigatedEventArgs> Navigated;

		public Uri Source
		{
			get => (Uri)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public bool CanGoBack
		{
			get => (bool)GetValue(CanGoBackProperty);
			set => SetValue(CanGoBackProperty, value);
		}

		public void GoBack() => GoBackRequested?.Invoke(this, EventArgs.Empty);

		/// <summary>
		/// The URL is wrapped in a UrlWebViewSource and reported with WebNavigationEvent.Refresh
		/// whatever kind of navigation caused it, and the given sender is passed on instead of this
		/// view.
		/// </summary>
		public void StartNavigation(object sender, string url)
		{
			var source = new UrlWebViewSource() { Url = url };
			Navigating?.Invoke(sender, new WebNavigatingEventArgs(WebNavigationEvent.Refresh, source, url));
		}

		public void FinishNavigation(object sender, WebNavigatedEventArgs e) => Navigated?.Invoke(sender, e);
	}
}
