using System;
using System.Collections.Generic;

using TorreLor.Extensions; // for Logger
using TorreLor.Services;  // for LoggerService
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	/// <summary>
	/// Custom list view using Cached strategies to optomise performance
	/// </summary>
	/// <seealso cref="Xamarin.Forms.ListView" />
	public class CustomListView : ListView
	{
		/// <summary>
		/// The default constructor picks RecycleElement, so cells are reused while scrolling and
		/// must take all their state from their binding context.
		/// </summary>
		public CustomListView() : base(ListViewCachingStrategy.RecycleElement)
		{
		}

		public CustomListView(ListViewCachingStrategy strategy) : base(strategy)
		{
		}

		public event Action ViewCellSizeChangedEvent;

		/// <summary> Requests the cells to update their size. </summary>
		public void ForceUpdateSize()
		{
			try
			{
				// Each resize request is tracked with the user's mobile number, or empty if none.
				// Any exception here or in a handler is logged, not rethrown.
				LoggerService.TrackEvent($"{nameof(CustomListView)}.{nameof(ForceUpdateSize)}", new Dictionary<string, string>() { { "Mobile", App.User.Mobile ?? string.Empty } });
				ViewCellSizeChangedEvent?.Invoke();
			}
			catch (Exception ex)
			{
				Logger.LogError(nameof(CustomListView), nameof(ForceUpdateSize), ex);
			}
		}

		public event Action ScrollToTopEvent;

		/// <summary> 
		/// Scrolls the view to the top
		/// </summary>
		public void ScrollToTop()
		{
			try
			{
				// Nothing happens unless a renderer has subscribed.
				ScrollToTopEvent?.Invoke();
			}
			catch (Exception ex)
			{
				Logger.LogError(nameof(CustomListView), nameof(ScrollToTop), ex);
			}
		}
	}
}
