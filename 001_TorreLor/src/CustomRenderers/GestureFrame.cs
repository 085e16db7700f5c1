/*
 * Frame that exposes swipe events and a bindable CommandParameter but detects no gestures itself.
 * A caller invokes OnSwipeDown, OnSwipeUp, OnSwipeLeft or OnSwipeRight, and each raises its
 * matching event with this frame as sender and null event args.
 */
using System;

using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	/// <summary>
	/// Frame for swipe commands
	/// </summary>
	/// <seealso cref="Xamarin.Forms.Frame" />
	public class GestureFrame : Frame
	{
		public event EventHandler SwipeDown;
		public event EventHandler SwipeUp;
		public event EventHandler SwipeRight;
		public event EventHandler SwipeLeft;

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		public static BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(GestureFrame));

		public GestureFrame() { }

		public void OnSwipeDown() => SwipeDown?.Invoke(this, null);

		public void OnSwipeUp() => SwipeUp?.Invoke(this, null);

		public void OnSwipeLeft() => SwipeLeft?.Invoke(this, null);

		public void OnSwipeRight() => SwipeRight?.Invoke(this, null);
	}
}
