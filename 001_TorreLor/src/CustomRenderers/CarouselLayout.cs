/*
 * Shows one item of a list at a time, built from ItemTemplate, and animates between items when the
 * selection changes. SelectedIndex and SelectedItem are kept in step. Changing the index runs the
 * slide-and-swap animation and then writes the matching item. Changing the item looks up its index
 * and sets SelectedIndex. Replacing ItemsSource first records where the current item sat in the
 * old list, then shows the first item of the new list and restores the recorded index. Each step
 * catches and logs its own exceptions instead of throwing them.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TorreLor.Extensions;

namespace TorreLor.CustomRenderers
{
    [Preserve(AllMembers = true)]
    public class CarouselLayout : ContentView
    {
        /// <summary>
        /// Fade leaves the view in place; Left and Right choose the slide direction for the next
        /// selection change only.
        /// </summary>
        public enum TransitionType
        {
            Fade,
            Left,
            Right
        }

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(propertyName: "SelectedIndex",
            returnType: typeof(int),
            declaringType: typeof(CarouselLayout),
            defaultValue: 0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnSelectedIndexChanged);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(propertyName: "SelectedItem",
            returnType: typeof(object),
            declaringType: typeof(CarouselLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnSelectedItemChanged);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(propertyName: "ItemsSource",
            returnType: typeof(IList),
            declaringType: typeof(CarouselLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnItemsSourceChanged,
            propertyChanging: OnItemsSourceChanging);

        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(propertyName: "IsSwipeEnabled",
            returnType: typeof(bool),
            declaringType: typeof(CarouselLayout),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: null);

        /// <summary>
        /// Index of the selected item in the outgoing list, captured while ItemsSource is changing;
        /// it is -1 when the item was not in that list, and it starts at 0.
        /// </summary>
        int selectedIndex;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool IsSwipeEnabled
        {
            get { return (bool)GetValue(IsSwipeEnabledProperty); }
            set { SetValue(IsSwipeEnabledProperty, value); }
        }

        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// Read once per selection change; UpdateSelectedItem resets it to Fade afterwards, so it
        /// has to be set again before each directional move.
        /// </summary>
        public TransitionType SetTransitionType { get; set; }

        /// <summary>
        /// Duration in milliseconds of each slide leg.
        /// </summary>
        public uint SetSpeed { get; set; } = 200;

        public CarouselLayout()
        {
        }

        public Xamarin.Forms.View GetContent()
        {
            return this.Content;
        }

        void ItemsSourceChanging()
        {
            try
            {
                if (this.ItemsSource == null)
                    return;

                // Runs from propertyChanging, so ItemsSource here is still the old list.
                this.selectedIndex = this.ItemsSource.IndexOf(this.SelectedItem);
            }
            catch (Exception e)
            {
                Logger.LogError("CarouselLayout", "ItemsSourceChanging", e);
            }
        }

        async Task UpdateSelectedItem()
        {
            int xStart = 0;
            int xEnd = 0;
            try
            {
                if (ItemsSource == null)
                    return;

                if (ItemsSource.Count <= 0)
                    return;

                // Example with Width 300 and Left: the current content slides to -300, the new
                // content is put in and jumped to +300, then slides back to 0, so it enters from
                // the right. Right mirrors this. With Fade both ends stay 0 and the view does not
                // move, though each leg still waits its duration.
                if (this.SetTransitionType == TransitionType.Left)
                {
                    xStart = (int)-this.Width;
                    xEnd = (int)this.Width;
                }
                else if (this.SetTransitionType == TransitionType.Right)
                {
                    xEnd = (int)-this.Width;
                    xStart = (int)this.Width;
                }

                await this.TranslateTo(xStart, 0, this.SetSpeed, Easing.Linear);

                // An index outside the list leaves the current content in place and later sets
                // SelectedItem to null.
                if (this.SelectedIndex >= 0 && this.SelectedIndex <= this.ItemsSource.Count - 1)
                {
                    object newContent = this.ItemsSource[this.SelectedIndex];
                    // ItemTemplate must be set and must produce a View; otherwise the exception is
                    // caught and logged.
                    Xamarin.Forms.View view = (Xamarin.Forms.View)this.ItemTemplate.CreateContent();

                    BindableObject bindable = view;
                    if (bindable != null)
                        bindable.BindingContext = newContent;

                    this.Content = view;
                }

                // One-millisecond move to the far side, so the new content is off screen before it
                // slides in.
                await this.TranslateTo(xEnd, 0, 1);

                await this.TranslateTo(0, 0, this.SetSpeed, Easing.Linear);

                // Writing SelectedItem fires OnSelectedItemChanged, but IndexOf returns the same
                // index, so UpdateSelectedIndex does not set SelectedIndex again. A null item is
                // ignored by that handler.
                this.SelectedItem = this.SelectedIndex > -1 && this.SelectedIndex <= this.ItemsSource.Count - 1 ? this.ItemsSource[this.SelectedIndex] : null;

                this.SetTransitionType = TransitionType.Fade;
            }
            catch (Exception e)
            {
                Logger.LogError("CarouselLayout", "UpdateSelectedItem", e);
            }
        }

        /// <summary>
        /// Starts the fade and returns without waiting for it to finish.
        /// </summary>
        void FadeAnimation(double opacity, uint length, Easing easing)
        {
            Task.Run(async () =>
            {
                await this.FadeTo(opacity, length, easing);
            });
        }

        void ItemsSourceChanged()
        {
            try
            {
                // Shows the first item at once, before any restored selection animates in.
                if (this.ItemsSource.Count > 0)
                {
                    object newContent = ItemsSource[0];
                    Xamarin.Forms.View view = (Xamarin.Forms.View)ItemTemplate.CreateContent();

                    BindableObject bindable = view;
                    if (bindable != null)
                        bindable.BindingContext = newContent;

                    this.Content = view;
                }

                // A bindable property raises no propertyChanged when set to its current value, so
                // when the remembered index equals SelectedIndex the handler is called directly to
                // rebuild the content. A remembered -1 leaves SelectedIndex untouched.
                if (this.selectedIndex >= 0 && this.selectedIndex == this.SelectedIndex)
                    OnSelectedIndexChanged(this, this.SelectedIndex, this.SelectedIndex);
                else if (this.selectedIndex >= 0)
                    this.SelectedIndex = this.selectedIndex;
            }
            catch (Exception e)
            {
                Logger.LogError("CarouselLayout", "ItemSourceChanged", e);
            }
        }

        void UpdateSelectedIndex(object newValue)
        {
            // This is a reference comparison, so an item that is this view's own BindingContext is
            // not looked up.
            if (this.SelectedItem == this.BindingContext)
                return;

            try
            {
                int newIndex = 0;

                // IndexOf returns -1 for an item that is not in the list. That sets SelectedIndex
                // to -1, which leaves the content unchanged.
                if (newValue != null)
                    newIndex = this.ItemsSource.IndexOf(newValue);

                if (newIndex != this.SelectedIndex)
                    this.SelectedIndex = newIndex;
            }
            catch (Exception e)
            {
                Logger.LogError("CarouselLayout", "UpdateSelectedIndex", e);
            }
        }

        /// <summary>
        /// A null ItemsSource is ignored, so the old content stays on screen.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                try
                {
                    ((CarouselLayout)bindable).ItemsSourceChanged();
                }
                catch (Exception e)
                {
                    Logger.LogError("CarouselLayout", "OnItemsSourceChanged", e);
                }
            }
        }

        static void OnItemsSourceChanging(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                try
                {
                    ((CarouselLayout)bindable).ItemsSourceChanging();
                }
                catch (Exception e)
                {
                    Logger.LogError("CarouselLayout", "OnItemsSourceChanging", e);
                }
            }
        }

        /// <summary>
        /// Because this is async void, SetValue returns before the animation finishes, and any
        /// exception can only be handled here.
        /// </summary>
        static async void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                try
                {
                    await ((CarouselLayout)bindable).UpdateSelectedItem();
                }
                catch (Exception e)
                {
                    Logger.LogError("CarouselLayout", "OnSelectedIndexChanged", e);
                }
            }
        }

        /// <summary>
        /// Null items are ignored, so clearing the selection does not reset SelectedIndex.
        /// </summary>
        static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                try
                {
                    ((CarouselLayout)bindable).UpdateSelectedIndex(newValue);
                }
                catch (Exception e)
                {
                    Logger.LogError("CarouselLayout", "OnSelectedItemChanged", e);
                }
            }
        }
    }
}
