/*
 * A pop-up for editing the note of a PropertyModel. Setting the bindable Property hands the model
 * to the view model and records its note as the baseline. Showing the pop-up fades in a dimmed
 * background and slides the frame up from below. Closing puts the baseline note back. Saving
 * stores the model through App.PropertyService, moves the baseline to the saved text and raises
 * DialogClosed. Both paths report the resulting note through DialogClosed.
 */
using System;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoteOnPropertyView : ContentView
    {
        public static readonly BindableProperty PropertyProperty = BindableProperty.Create(propertyName: "Property", returnType: typeof(PropertyModel), declaringType: typeof(NoteOnPropertyView), defaultValue: default(PropertyModel), propertyChanged: OnPropertyChanged);
        /// <summary>
        /// Static, so the last snapshot is shared by every instance; baselineNote holds the
        /// snapshot for this instance only.
        /// </summary>
        public static string oldNote = "";
        string baselineNote = "";

        public event EventHandler OnSavedNote;
        public event EventHandler<string> DialogClosed;
        public event EventHandler OnDimmingMenu;

        NoteOnPropertyViewViewModel vm;

        public PropertyModel Property
        {
            get { return (PropertyModel)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        public NoteOnPropertyView()
        {
            vm = new NoteOnPropertyViewViewModel();
            // OnSavedNote fires in a continuation once SaveNote finishes. SaveNote catches its own
            // exceptions, so the event is raised after a failed save too. Whether a tap can run
            // the command depends on vm.canClick.
            vm.SaveCommand = new Command(async () => await SaveNote().ContinueWith(n => { OnSavedNote?.Invoke(this, null); }), () => vm.canClick);
            InitializeComponent();
            AddGestures();

            // The binding context is set after InitializeComponent, so the named element already
            // exists.
            alNoteOnPropertyView.BindingContext = vm;
        }

        public void ShowNoteOnPropertyPopUp(bool isMenuPage = false)
        {
            ShowDialogAnimation(frPopUp, slBackground, isMenuPage);
        }

        public void CloseNoteOnPropertyPopUp()
        {
            // Unsaved edits are thrown away here, so DialogClosed reports the last saved or bound
            // note.
            vm.Property.Note = baselineNote;
            HideDialog();
        }

        void AddGestures()
        {
            cvClose.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => CloseNoteOnPropertyPopUp()) });
            // The save tap goes through the same command, so the canClick gate covers it as well.
            cfSave.GestureRecognizers.Add(new TapGestureRecognizer { Command = vm.SaveCommand });
        }

        async System.Threading.Tasks.Task SaveNote()
        {
            vm.CanClick(false);
            try
            {
                LoggerService.TrackEvent("NoteOnPropertyView.SaveNote", new System.Collections.Generic.Dictionary<string, string>() {
                    {
                        "Mobile",
                        App.User.Mobile ?? string.Empty
                    }
                });
                await App.PropertyService.SaveAndUpdateProperty(vm.Property);
                // Snapshot after a successful save, so closing restores the saved
                // text rather than an earlier version.
                baselineNote = oldNote = vm.Property.Note;
                HideDialog();
            }
            catch (Exception e)
            {
                Extensions.Logger.LogError("NoteOnPropertyView", "SaveNote", e);
            }
            // Clicking is turned back on whether the save succeeded or failed.
            vm.CanClick(true);
        }

        void HideDialog()
        {
            DialogClosed?.Invoke(this, vm.Property.Note);
        }

        void ShowDialogAnimation(VisualElement visibleElement, VisualElement backgroundElement, bool isMenuPage)
        {
            int top = 0;
            const uint length = 200;

            // The frame's final offset is -(top / 2). On iOS outside the menu that is -22,
            // elsewhere outside the menu -30, and on a menu page 0.
            if (!isMenuPage)
            {
                top = 60;

                if (DeviceInfoService.IsIOS)
                    top = 44;
            }

            double totalHeight = backgroundElement.Height;

            // A height of zero or less means the layout has not been measured yet, so the slide
            // starts 500 units down.
            if (totalHeight <= 0) totalHeight = 500;

            // The frame is moved below the visible area before it becomes visible, so it never
            // shows at its final position first.
            visibleElement.TranslationY = totalHeight;
            backgroundElement.IsVisible = true;
            visibleElement.IsVisible = true;

            OnDimmingMenu?.Invoke(this, null);

            var animationA = OpacityAnimation(backgroundElement, 0, 0.5);
            var animationB = TranslateYAnimation(visibleElement, totalHeight, -(top / 2));

            // The two animations have different names and run at the same time over 200 ms,
            // ticking every 16 ms.
            this.Animate("ShowBackground", animationA, rate: 16, length: length, finished: (d, f) => { });
            this.Animate("ShowVisibleElement", animationB, rate: 16, length: length, finished: (d, f) => { });
        }

        static Animation TranslateYAnimation(VisualElement element, double from, double to)
        {
            return new Animation((d) =>
            {
                element.TranslationY = d;
            }, from, to);
        }

        static Animation OpacityAnimation(VisualElement element, double from, double to)
        {
            return new Animation((d) =>
            {
                element.Opacity = d;
            }, from, to);
        }

        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                // A null value is ignored, so the previous model and baseline stay in place.
                if (newValue != null)
                {
                    NoteOnPropertyView view = (NoteOnPropertyView)bindable;
                    view.vm.Property = (PropertyModel)newValue;
                    oldNote = view.baselineNote = view.vm.Property.Note;
                }
            }
            catch (Exception e)
            {
                Extensions.Logger.LogError("NoteOnPropertyView", "OnPropertyChanged", e);
            }
        }

        async void NoteEditor_Focused(object sender, FocusEventArgs e)
        {
            await frPopUp.TranslateTo(0, -100, 100);
        }

        async void NoteEditor_Unfocused(object sender, FocusEventArgs e)
        {
            // This returns the frame to 0, not to the -(top / 2) offset set when the pop-up was
            // shown.
            await frPopUp.TranslateTo(0, 0, 100);
        }
    }
}
