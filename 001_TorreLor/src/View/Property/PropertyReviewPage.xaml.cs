/*
 * Builds a property review questionnaire at runtime and writes each answer back to the view
 * model's question list. The constructor has the view model load its questions, then
 * BuildQuestions adds one control per question type to slQuestions. Every input handler ends in
 * SaveAnswer, which finds the matching question in vm.Questions by QuestionID. The slider handlers
 * snap values to steps and delay the save by 300 ms through one shared CancellationTokenSource.
 * Question 5 also drives an apply control, and tapping it runs OnApplyClicked, which opens a link
 * or shows the processing overlay in cvProcessing while an emailed form is requested.
 */
using TorreLor.Converters;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.Property;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Property
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyReviewPage : ContentPage
    {
        /// <summary>
        /// Shared by both slider handlers. Each accepted value change swaps in a fresh source and
        /// cancels the old one, so only the last change within 300 ms reaches SaveAnswer. Because
        /// one source serves every slider, a change on any slider also cancels a save still pending
        /// from another.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private PropertyReviewPageViewModel vm;
        /// <summary>
        /// Price slider values snap to multiples of this step. For example, a raw 37.4 gives
        /// Math.Round(7.48) = 7, and 7 × 5 = 35.
        /// </summary>
        private static double priceSliderStepValue = 5;
        private bool isScrolling = false;
        /// <summary>
        /// Plain sliders snap to whole numbers. For example, 3.6 rounds to 4 and 3.4 rounds to 3.
        /// </summary>
        private static double sliderStepValue = 1;
        /// <summary>
        /// Set only while the emailed-form request in OnApplyClicked is running. While it is set,
        /// OnBackButtonPressed consumes every back press, so the page cannot be left mid-request.
        /// </summary>
        private bool isProcessing = false;

        /// <summary>
        /// The order matters here. The view model needs Property set before SetQuestions and
        /// BindingContext. InitializeComponent must run before BuildQuestions, because the XAML
        /// creates slQuestions, the container every question control is added to.
        /// </summary>
        public PropertyReviewPage(PropertyModel property, Command onSavedCommand)
        {
            vm = new PropertyReviewPageViewModel(this);
            vm.Property = property;
            vm.OnSavedCommand = onSavedCommand;
            vm.SetQuestions();
            BindingContext = vm;
            InitializeComponent();
            BuildQuestions();
        }

        protected override void OnAppearing()
        {
            // Clears the navigation guard each time the page shows. Handlers that return early
            // while vm.IsNavigating is true (apply, save, scroll) then respond again after the
            // page reappears.
            vm.IsNavigating = false;
            base.OnAppearing();
        }

        /// <summary>
        /// Walks vm.Questions in order and appends the matching control for each question, so the
        /// on-screen order is the list order. A question type the switch does not handle gets no
        /// control, but it still gets a divider.
        /// </summary>
        private void BuildQuestions()
        {
            foreach (var question in vm.Questions)
            {
                switch (question.QuestionType)
                {
                    case QuestionType.StarRating:
                        slQuestions.Children.Add(BuildStarRating(question));
                        break;
                    case QuestionType.Comment:
                        slQuestions.Children.Add(BuildComment(question));
                        break;
                    case QuestionType.SmileRating:
                        slQuestions.Children.Add(BuildSmileRating(question));
                        break;
                    case QuestionType.PriceSlider:
                        slQuestions.Children.Add(BuildPriceSlider(question));
                        break;
                    case QuestionType.Buttons:
                        slQuestions.Children.Add(BuildButtons(question));
                        // Drawing the apply frame straight after question 5's buttons means an
                        // answer already saved as Yes or Unsure shows the frame on first load. In
                        // that case the frame sits between the buttons and their divider.
                        if (question.QuestionID == 5) //did you inspect?
                        {
                            DrawApplyButton(question);
                        }
                        break;
                    case QuestionType.Picker:
                        slQuestions.Children.Add(BuildPicker(question));
                        break;
                    case QuestionType.Slider:
                        slQuestions.Children.Add(BuildSlider(question));
                        break;
                    default:
                        break;
                }
                // A thin grey line after every question, including ones with no control, so the
                // questions stay visually separated.
                var underline = new BoxView();
                underline.Color = Colors.LightGrey;
                underline.Margin = new Thickness(20, 10);
                underline.HeightRequest = 1;

                slQuestions.Children.Add(underline);
            }
        }

        /// <summary>
        /// Row 0 holds the title and options start at row 1, four per row. Columns are added until
        /// there are four, so two options get two half-width columns. Six options fill columns 0–3
        /// of row 1 and columns 0–1 of row 2, and a third Auto row is defined because the count is
        /// at least 5.
        /// </summary>
        private Grid BuildButtons(PropertyQuestionResult question)
        {
            int col = 0;
            int row = 1;
            int i = 1;
            Grid grid = new Grid{ RowDefinitions = new RowDefinitionCollection(), ColumnDefinitions = new ColumnDefinitionCollection() };
            grid.Margin = new Thickness(10);
            grid.BindingContext = question;
            grid.ColumnSpacing = 10;
            grid.RowSpacing = 10;
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            if (question.OptionsList.Count >= 5)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            }

            foreach (string option in question.OptionsList)
            {
                if (grid.ColumnDefinitions.Count < 4)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                Button button = new Button();
                button.Text = option;
                button.TextColor = Colors.DarkGrey;
                button.BackgroundColor = Color.White;
                button.BorderColor = Colors.DarkGrey;
                button.BorderWidth = 1;
                // Option buttons are numbered from 1 in option order, giving btnOption1,
                // btnOption2 and so on.
                button.ClassId = "btnOption" + i.ToString();
                i += 1;
                button.BindingContext = question;
                // Every button shares one handler. The handler reads the question from the
                // button's BindingContext and the answer from the button's Text.
                button.Clicked += btnOption_Clicked;
                grid.Children.Add(button, col, row);
                col++;
                // Wraps to the next row after the fourth column. The check runs after col++, so
                // the fifth option lands at column 0 of the next row.
                if (col >= 4)
                {
                    row += 1;
                    col = 0;
                }
                // Pre-highlights the option whose text exactly equals the stored answer, so a
                // previous answer is visible when the page opens.
                if (question.Answer == button.Text)
                {
                    button.TextColor = Color.White;
                    button.BackgroundColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                }
            }

            Label label = new Label();
            label.SetBinding(Label.TextProperty, "QuestionTitle");
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.TextColor = Colors.Grey;
            label.FontSize = 16;
            // The title spans however many columns were created, so it stays centred across the
            // whole button row.
            grid.Children.Add(label, 0, grid.ColumnDefinitions.Count, 0, 1);

            return grid;
        }

        /// <summary>
        /// The editor's Text is copied once from Answer rather than bound. Edits reach the question
        /// only through Comment_Completed, so text typed without a Completed event is not saved.
        /// </summary>
        private StackLayout BuildComment(PropertyQuestionResult question)
        {
            StackLayout layout = new StackLayout();
            layout.Padding = new Thickness(10);

            Label title = new Label();
            title.Text = question.QuestionTitle;
            title.HorizontalTextAlignment = TextAlignment.Center;
            title.HorizontalOptions = LayoutOptions.CenterAndExpand;
            title.FontSize = 16;
            title.TextColor = Colors.Grey;

            layout.Children.Add(title);

            var commentFrame = new CustomFrame();
            commentFrame.BackgroundColor = Color.White;
            commentFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
            commentFrame.Padding = 5;
            commentFrame.BorderColor = Colors.DarkGrey;
            commentFrame.HasShadow = false;

            var comment = new CustomEditor();
            comment.Text = question.Answer;
            comment.BindingContext = question;
            comment.HeightRequest = 120;
            comment.HideBorder = true;
            comment.TextColor = Colors.DarkGrey;
            comment.Completed += Comment_Completed;

            commentFrame.Content = comment;
            layout.Children.Add(commentFrame);
            return layout;
        }

        /// <summary>
        /// The picker's items and selection are bound to OptionsList and Answer on the question,
        /// which is the layout's BindingContext. Picker_SelectedIndexChanged handles the question 5
        /// apply banner.
        /// </summary>
        private StackLayout BuildPicker(PropertyQuestionResult question)
        {
            StackLayout layout = new StackLayout();
            layout.Padding = new Thickness(0, 10, 0, 10);
            layout.BindingContext = question;

            Label label = new Label();
            label.SetBinding(Label.TextProperty, "QuestionTitle");
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.TextColor = Colors.Grey;
            label.FontSize = 16;
            layout.Children.Add(label);

            CustomFrame frame = new CustomFrame();
            frame.HasShadow = false;
            frame.Padding = 10;
            frame.BorderColor = Colors.Grey;
            frame.HorizontalOptions = LayoutOptions.FillAndExpand;
            frame.BackgroundColor = Color.White;

            var picker = new CustomPicker();
            picker.SetBinding(Picker.ItemsSourceProperty, "OptionsList");
            picker.SetBinding(Picker.SelectedItemProperty, "Answer");
            picker.SelectedIndexChanged += Picker_SelectedIndexChanged;
            picker.HideBorder = true;

            frame.Content = picker;

            layout.Children.Add(frame);

            return layout;
        }

        /// <summary>
        /// The rating layout inherits the question as its context. It takes its star range from
        /// MinOption and MaxOption and binds Rating two-way to Answer. The label above the stars
        /// renders the current Rating through StarRatingTextConverter. A tap also saves explicitly
        /// through Rating_OnStarTapped.
        /// </summary>
        private StackLayout BuildStarRating(PropertyQuestionResult pqr)
        {
            StackLayout layout = new StackLayout();
            layout.VerticalOptions = LayoutOptions.FillAndExpand;
            layout.Spacing = 0;
            layout.Padding = new Thickness(0, 10, 0, 10);
            layout.BindingContext = pqr;

            Label question = new Label();
            question.SetBinding(Label.TextProperty, "QuestionTitle");
            question.HorizontalTextAlignment = TextAlignment.Center;
            question.HorizontalOptions = LayoutOptions.FillAndExpand;
            question.TextColor = Colors.Grey;
            question.FontSize = 16;
            layout.Children.Add(question);

            StarRatingLayout rating = new StarRatingLayout();
            rating.HeightRequest = 35;
            rating.Children.Add(new Label());
            rating.SetBinding(BindableObject.BindingContextProperty, ".");
            rating.Orientation = StackOrientation.Horizontal;
            rating.HorizontalOptions = LayoutOptions.Center;
            rating.SetBinding(StarRatingLayout.MaxRatingProperty, "MaxOption");
            rating.SetBinding(StarRatingLayout.MinRatingProperty, "MinOption");
            // TwoWay lets a tap update Answer directly, as well as letting a stored Answer draw
            // the initial stars.
            rating.SetBinding(StarRatingLayout.RatingProperty, "Answer", BindingMode.TwoWay);
            rating.OnStarTapped += Rating_OnStarTapped;

            Label ratingText = new Label();
            ratingText.SetBinding(Label.TextProperty, new Binding() { Source = rating, Path = "Rating", Converter = new StarRatingTextConverter() });
            ratingText.HorizontalTextAlignment = TextAlignment.Center;
            ratingText.TextColor = Colors.DarkGrey;
            ratingText.FontAttributes = FontAttributes.Bold;

            layout.Children.Add(ratingText);
            layout.Children.Add(rating);

            return layout;
        }

        /// <summary>
        /// Mirrors BuildStarRating with a smile layout and a 40-unit height. It reuses the star
        /// text converter and the same tap handler, so both rating kinds save in the same way.
        /// </summary>
        private StackLayout BuildSmileRating(PropertyQuestionResult pqr)
        {
            StackLayout layout = new StackLayout();
            layout.VerticalOptions = LayoutOptions.FillAndExpand;
            layout.Spacing = 0;
            layout.Padding = new Thickness(0, 10);
            layout.BindingContext = pqr;

            Label question = new Label();
            question.SetBinding(Label.TextProperty, "QuestionTitle");
            question.HorizontalTextAlignment = TextAlignment.Center;
            question.HorizontalOptions = LayoutOptions.FillAndExpand;
            question.TextColor = Colors.Grey;
            question.FontSize = 16;
            layout.Children.Add(question);

            SmileRatingLayout rating = new SmileRatingLayout();
            rating.HeightRequest = 40;
            rating.Padding = 5;
            rating.Children.Add(new Label());
            rating.SetBinding(BindableObject.BindingContextProperty, ".");
            rating.Orientation = StackOrientation.Horizontal;
            rating.HorizontalOptions = LayoutOptions.Center;
            rating.SetBinding(SmileRatingLayout.MaxRatingProperty, "MaxOption");
            rating.SetBinding(SmileRatingLayout.MinRatingProperty, "MinOption");
            rating.SetBinding(SmileRatingLayout.RatingProperty, "Answer", BindingMode.TwoWay);
            rating.OnSmileTapped += Rating_OnStarTapped;

            Label ratingText = new Label();
            ratingText.SetBinding(Label.TextProperty, new Binding() { Source = rating, Path = "Rating", Converter = new StarRatingTextConverter() });
            ratingText.HorizontalTextAlignment = TextAlignment.Center;
            ratingText.TextColor = Colors.DarkGrey;
            ratingText.FontAttributes = FontAttributes.Bold;

            layout.Children.Add(ratingText);
            layout.Children.Add(rating);

            return layout;
        }

        /// <summary>
        /// QuestionSlider receives the whole question through InspectionResultProperty. The label
        /// under it shows the slider's live Value through StringToDoubleConverter, so it updates
        /// while dragging before the debounced save runs.
        /// </summary>
        private StackLayout BuildSlider(PropertyQuestionResult pqr)
        {
            StackLayout layout = new StackLayout();
            layout.Padding = new Thickness(0, 10, 0, 10);
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.BindingContext = pqr;

            Label question = new Label();
            question.SetBinding(Label.TextProperty, "QuestionTitle");
            question.HorizontalTextAlignment = TextAlignment.Center;
            question.HorizontalOptions = LayoutOptions.CenterAndExpand;
            question.FontSize = 16;

            layout.Children.Add(question);

            QuestionSlider slider = new QuestionSlider()
            {
                TrackColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor")
            };
            slider.SetBinding(QuestionSlider.InspectionResultProperty, ".");
            // Slider_ValueChanged snaps to whole numbers and saves only after 300 ms of no further
            // changes.
            slider.ValueChanged += Slider_ValueChanged;

            layout.Children.Add(slider);

            Label value = new Label();
            value.SetBinding(Label.TextProperty, new Binding() { Source = slider, Path = "Value", Converter = new StringToDoubleConverter(), StringFormat = "{0}" });
            value.HorizontalOptions = LayoutOptions.CenterAndExpand;
            value.HorizontalTextAlignment = TextAlignment.Center;

            layout.Children.Add(value);

            return layout;
        }

        /// <summary>
        /// Uses a 3×3 grid with column widths 1:6:1. Row 0 is the title and row 1 the price, both
        /// spanning all columns. Row 2 has a coin image on the left, the slider in the wide middle
        /// column and a notes image on the right.
        /// </summary>
        private Grid BuildPriceSlider(PropertyQuestionResult pqr)
        {
            Grid grid = new Grid { RowDefinitions = new RowDefinitionCollection(), ColumnDefinitions = new ColumnDefinitionCollection() };
            grid.Margin = new Thickness(10);
            grid.BindingContext = pqr;
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;

            //slider header
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            //slider value
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            //slider
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Label question = new Label();
            question.SetBinding(Label.TextProperty, "QuestionTitle");
            question.HorizontalTextAlignment = TextAlignment.Center;
            question.TextColor = Colors.Grey;
            question.HorizontalOptions = LayoutOptions.CenterAndExpand;
            question.FontSize = 16;

            grid.Children.Add(question, 0, 0);
            Grid.SetColumnSpan(question, 3);

            QuestionSlider slider = new QuestionSlider()
            {
                TrackColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor")
            };
            slider.SetBinding(QuestionSlider.InspectionResultProperty, ".");
            // PriceSlider_ValueChanged snaps values to steps of 5 before the debounced save.
            slider.ValueChanged += PriceSlider_ValueChanged;
            slider.HorizontalOptions = LayoutOptions.FillAndExpand;

            Label value = new Label();
            // Prefixes the displayed value with Culture.CurrencySymbol. For example, a slider
            // value of 35 shows as the symbol followed by 35.
            value.SetBinding(Label.TextProperty, new Binding() { Source = slider, Path = "Value", Converter = new StringToDoubleConverter(), StringFormat = Culture.CurrencySymbol + "{0}" });
            value.HorizontalOptions = LayoutOptions.CenterAndExpand;
            value.TextColor = Colors.DarkGrey;
            value.FontAttributes = FontAttributes.Bold;
            value.HorizontalTextAlignment = TextAlignment.Center;

            grid.Children.Add(value, 0, 1);
            grid.Children.Add(slider, 1, 2);
            Grid.SetColumnSpan(value, 3);

            var coins = new Image();
            coins.HeightRequest = 15;
            coins.Aspect = Aspect.AspectFit;
            coins.Source = "coins.png";
            coins.VerticalOptions = LayoutOptions.Center;
            coins.HorizontalOptions = LayoutOptions.Center;

            grid.Children.Add(coins, 0, 2);

            var notes = new Image();
            notes.HeightRequest = 20;
            notes.Aspect = Aspect.AspectFit;
            notes.Source = "notes.png";
            notes.VerticalOptions = LayoutOptions.Center;
            notes.HorizontalOptions = LayoutOptions.Center;

            grid.Children.Add(notes, 2, 2);

            return grid;
        }

        /// <summary>
        /// Saves the tapped option, clears the old highlight, then highlights the tapped button.
        /// For question 5 it also redraws the apply frame and scrolls so the frame is in view.
        /// Exceptions only reset the navigation guard.
        /// </summary>
        private async void btnOption_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                PropertyQuestionResult Answer = (PropertyQuestionResult)btn.BindingContext;
                // The answer must be saved before RedrawButtons runs, because RedrawButtons keeps
                // any button whose text equals the saved answer.
                SaveAnswer(Answer, btn.Text);

                RedrawButtons((Grid)btn.Parent, Grid.GetRow(btn));

                btn.TextColor = Color.White;
                btn.BackgroundColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");

                if (Answer.QuestionID == 5) //did you inspect?
                {
                    DrawApplyButton(Answer);
                    Xamarin.Forms.View applyButton = slQuestions.Children.Where(c => c.ClassId == "frApplyButton").FirstOrDefault();
                    if (applyButton == null)
                    {
                        return;
                    }

                    // The scroll offset places the frame's bottom edge 10 units above the bottom
                    // of the scroll view. For example, with a view height of 600, a frame height
                    // of 50 and a frame Y of 1200, the offset is 1200 − (600 − 60) = 660.
                    double scrollTo = svQuestions.Height - (applyButton.Height + 10);
                    scrollTo = applyButton.Y - scrollTo;

                    //wait for keyboard to disappear before scrolling = 100ms
                    isScrolling = false;
                    await Task.Delay(100);
                    // The user may have started leaving the page during the delay. Skipping the
                    // scroll avoids acting on a page that is navigating away.
                    if (vm.IsNavigating)
                    {
                        return;
                    }
                    await svQuestions.ScrollToAsync(0, scrollTo, false);
                }
            }
            catch (Exception ex)
            {
                vm.IsNavigating = false;
            }
        }

        /// <summary>
        /// Returning true consumes the back press. While the emailed-form request runs, back is
        /// ignored. If the result overlay is visible, back closes it and sets App.DialogBack
        /// instead of leaving. Otherwise the page marks itself navigating and returns false so
        /// normal back navigation happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.isProcessing)
            {
                return true;
            }

            if (cvProcessing.IsVisible)
            {
                CloseProcessingDialog();
                App.DialogBack = true;
                return true;
            }

            vm.IsNavigating = true;
            base.OnBackButtonPressed();
            return false;
        }

        /// <summary>
        /// The editor's BindingContext is the question set in BuildComment, so the typed text is
        /// saved against that question's ID.
        /// </summary>
        private void Comment_Completed(object sender, System.EventArgs e)
        {
            Editor editor = (Editor)sender;
            PropertyQuestionResult Answer = (PropertyQuestionResult)editor.BindingContext;
            SaveAnswer(Answer, editor.Text);
        }

        /// <summary>
        /// Resets every button in the grid whose background equals Colors.Maroon and whose text
        /// differs from the question's saved answer. Non-button children such as the title label
        /// are skipped. The highlight for the tapped button is applied afterwards by the caller.
        /// </summary>
        private void RedrawButtons(Grid grid, int row)
        {
            PropertyQuestionResult Answer = (PropertyQuestionResult)grid.BindingContext;
            for (int i = 0; i < grid.Children.Count; i++)
            {
                var btn = grid.Children[i] as Button;
                if (btn != null)
                {
                    if (btn != null && btn.BackgroundColor == Colors.Maroon && btn.Text != Answer.Answer)
                    {
                        btn.TextColor = Colors.DarkGrey;
                        btn.BackgroundColor = Color.White;
                        btn.BorderWidth = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Only question 5 does anything here. The banner is hidden first, then rebuilt only when
        /// the answer is Yes, so any other choice leaves it hidden. A null selection returns
        /// immediately, before the question is even read.
        /// </summary>
        private void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Picker picker = (Picker)sender;
            if (picker.SelectedItem == null)
            {
                return;
            }
            PropertyQuestionResult pqr = (PropertyQuestionResult)picker.BindingContext;
            if (pqr != null && pqr.QuestionID == 5) //did you inspect?
            {
                slButton.IsVisible = false;
                if (pqr.Answer == "Yes")
                {
                    slButton.Children.Clear();
                    int col = 0;
                    // Saves the option at the picker's selected index, so the stored answer is the
                    // list entry rather than the displayed item object.
                    SaveAnswer(pqr, pqr.OptionsList[picker.SelectedIndex]);

                    Grid grid = new Grid();
                    grid.BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                    grid.Margin = new Thickness(0);

                    // Gives the banner one 60-unit row. It starts with a single star column and
                    // gains a second column below when an app icon is shown.
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    grid.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(() =>
                        {
                            // Falls back to the agent website when there is no ApplyLink; a website
                            // that is empty or cannot form a URI is not opened.
                            if(vm.Property.ApplyLink != null && vm.Property.ApplyLink != "")
                            {
                                Device.OpenUri(new Uri(vm.Property.ApplyLink));
                            }
                            else
                            {
                                OpenApplyLink(vm.Property.Agent.Website);
                            }
                        })
                    });

                    // Only the OneForm and TRA link types get an icon. The icon goes in column 0
                    // and pushes the label into column 1, left aligned. Otherwise the label sits
                    // alone, centred.
                    if (vm.Property.LinkType == ApplicationLink.OneForm || vm.Property.LinkType == ApplicationLink.TRA)
                    {
                        col = 1;
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                        var icon = new Image();
                        if (vm.Property.LinkType == ApplicationLink.OneForm) { icon.Source = "oneform.png"; }

                        // ApplyWithTA overrides the link-type icon with the image named by the
                        // ActivityIconFilled application resource. When ApplyWithTA is false, a
                        // TRA link uses its own icon.
                        if (vm.Property.ApplyWithTA) { icon.Source = Application.Current.Resources["ActivityIconFilled"].ToString(); }
                        else if (vm.Property.LinkType == ApplicationLink.TRA)
                        {
                            icon.Source = "tAPP.png";
                        }
                        icon.Aspect = Aspect.AspectFit;
                        icon.HeightRequest = 50;
                        icon.HorizontalOptions = LayoutOptions.End;
                        icon.VerticalOptions = LayoutOptions.Center;
                        icon.Margin = new Thickness(0, 0, 10, 0);

                        grid.Children.Add(icon, 0, 0);
                    }

                    var label = new Label();
                    label.Text = "Apply Online";
                    label.VerticalTextAlignment = TextAlignment.Center;

                    if (col == 1)
                    {
                        label.HorizontalTextAlignment = TextAlignment.Start;
                        label.HorizontalOptions = LayoutOptions.Start;
                    }
                    else
                    {
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        label.HorizontalOptions = LayoutOptions.Center;
                    }


                    label.TextColor = Color.White;

                    grid.Children.Add(label, col, 0);

                    slButton.Children.Add(grid);
                    slButton.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Serves both the star and smile layouts. The sender is the tapped image, its
        /// BindingContext is the question, and its ClassId is stored as the answer.
        /// </summary>
        private void Rating_OnStarTapped(object sender, EventArgs e)
        {
            var image = (Image)sender;
            PropertyQuestionResult rating = (PropertyQuestionResult)image.BindingContext;
            SaveAnswer(rating, image.ClassId);
        }

        /// <summary>
        /// Snaps the value to a multiple of 5. Setting slider.Value inside the handler can raise
        /// ValueChanged again, but that second value is already on a step and stays put. Changes
        /// are ignored until the slider's Minimum and Maximum equal the parsed MinOption and
        /// MaxOption. double.Parse throws if either option is not numeric.
        /// </summary>
        private void PriceSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var newStep = Math.Round(e.NewValue / priceSliderStepValue);
            var slider = (Slider)sender;
            slider.Value = newStep * priceSliderStepValue;
            var resultModel = (PropertyQuestionResult)slider.BindingContext;
            if (slider.Minimum != double.Parse(resultModel.MinOption) || slider.Maximum != double.Parse(resultModel.MaxOption))
            {
                return;
            }
            // Interlocked.Exchange installs the new source and returns the old one in one step.
            // Cancelling the old source stops the previous pending save.
            CancellationTokenSource cts = Interlocked.Exchange(ref this.tokenSource, new CancellationTokenSource());
            cts.Cancel();

            // NotOnCanceled skips the save when a newer change cancelled this delay.
            // FromCurrentSynchronizationContext runs the save on the UI context the handler ran
            // on. The value is read from the slider when the save runs, not captured when the
            // change happened.
            Task.Delay(TimeSpan.FromMilliseconds(300), this.tokenSource.Token)
                .ContinueWith(a =>
                {
                    SaveAnswer(resultModel, slider.Value.ToString());
                }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Works the same way as PriceSlider_ValueChanged, but snaps to whole numbers and shares
        /// the same token source and 300 ms delay.
        /// </summary>
        private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var slider = (Slider)sender;
            var newStep = Math.Round(e.NewValue / sliderStepValue);
            slider.Value = newStep * sliderStepValue;
            PropertyQuestionResult resultModel = (PropertyQuestionResult)slider.BindingContext;

            if (slider.Minimum != double.Parse(resultModel.MinOption) || slider.Maximum != double.Parse(resultModel.MaxOption))
            {
                return;
            }
            CancellationTokenSource cts = Interlocked.Exchange(ref this.tokenSource, new CancellationTokenSource());
            cts.Cancel();

            Task.Delay(TimeSpan.FromMilliseconds(300), this.tokenSource.Token)
                .ContinueWith(a =>
                {
                    SaveAnswer(resultModel, slider.Value.ToString());
                }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Writes to the entry in vm.Questions with the same QuestionID, not to the object passed
        /// in. This keeps the view model's list the only record of answers. An unknown ID is
        /// ignored, and with duplicate IDs only the first match is updated.
        /// </summary>
        private void SaveAnswer(PropertyQuestionResult question, string answer)
        {
            var questionResult = vm.Questions.Where(q => q.QuestionID == question.QuestionID).FirstOrDefault();
            if (questionResult != null)
            {
                questionResult.Answer = answer;
            }
        }

        /// <summary>
        /// Marks the view model as saving and waits for vm.SaveAnswers. It then navigates back
        /// unless navigation has already started. IsSaving is cleared only after NavigateBack
        /// returns.
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            vm.IsSaving = true;
            await vm.SaveAnswers();
            if (vm.IsNavigating)
            {
                return;
            }
            vm.IsNavigating = true;
            await NavigationService.NavigateBack(true);
            vm.IsSaving = false;
        }

        /// <summary>
        /// At most one apply frame exists, because any earlier frame found by its frApplyButton
        /// ClassId is removed first. A new frame is added only for a Yes or Unsure answer when the
        /// country is Australia. When added, the frame also empties the picker banner in slButton.
        /// </summary>
        private void DrawApplyButton(PropertyQuestionResult pqr)
        {
            var prevApply = slQuestions.Children.Where(v => v.ClassId == "frApplyButton").FirstOrDefault();
            if (prevApply != null)
            {
                slQuestions.Children.Remove(prevApply);
            }

            //Action to take when ok to inspect
            if (pqr.Answer == "Yes" || pqr.Answer == "Unsure")
            {
                if (PreferencesService.Country == Country.Australia)
                {
                    var frApply = new CustomFrame();
                    frApply.ClassId = "frApplyButton";
                    frApply.HasShadow = false;
                    frApply.BackgroundColor = Color.White;
                    frApply.Padding = new Thickness(10);
                    frApply.HeightRequest = 30;
                    frApply.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    frApply.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnApplyClicked()) });

                    var layout = new StackLayout();
                    layout.Orientation = StackOrientation.Horizontal;
                    layout.Spacing = 10;

                    var img = new Image();
                    img.HeightRequest = 30;
                    img.Aspect = Aspect.AspectFit;
                    img.HorizontalOptions = LayoutOptions.Center;

                    var lblApply = new Label();
                    lblApply.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                    lblApply.FontSize = 16;
                    lblApply.HorizontalOptions = LayoutOptions.Center;
                    lblApply.VerticalTextAlignment = TextAlignment.Center;
                    lblApply.VerticalOptions = LayoutOptions.Center;

                    //app apply
                    switch (vm.Property.LinkType)
                    {
                        case ApplicationLink.OneForm:
                            img.Source = "one_form_icon.png";
                            layout.Children.Add(img);
                            lblApply.Text = "Apply Online";
                            layout.Children.Add(lblApply);
                            break;
                        case ApplicationLink.TRA:
                            img.Source = "t_app_icon.png";
                            layout.Children.Add(img);
                            lblApply.Text = "Apply Online";
                            layout.Children.Add(lblApply);
                            break;
                        default:
                            frApply.BorderColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                            lblApply.Text = "Get Application Form";
                            layout.Children.Add(lblApply);
                            break;
                    }

                    //apply link regardless of app link
                    if (vm.Property.ApplyWith2Apply)
                    {
                        layout.Children.Remove(lblApply);
                        img.Source = "twoapply_icon.png";
                        if (!layout.Children.Contains(img))
                        {
                            layout.Children.Add(img);
                        }
                        frApply.BorderColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                        layout.WidthRequest = 130;
                        img.HorizontalOptions = LayoutOptions.CenterAndExpand;

                    }

                    frApply.Content = layout;
                    slQuestions.Children.Add(frApply);
                    slButton.Children.Clear();
                }
            }
        }

        /// <summary>
        /// The guard blocks repeat taps while a request is running. The order of checks is:
        /// inspection status, then the TwoApplyService link, then the property's ApplyLink. Only
        /// when no link opens does it email the PDF form behind the processing overlay. On failure
        /// it waits one second before showing the result layout. Errors are logged, and the overlay
        /// is closed if it was open.
        /// </summary>
        private async void OnApplyClicked()
        {
            try
            {
                if (vm.IsNavigating)
                {
                    return;
                }

                vm.IsNavigating = true;
                var inspected = await PropertyInspected();
                if (!inspected && !vm.Property.ApplyWith2Apply)
                {
                    // Applying requires an inspected property unless ApplyWith2Apply is set. The
                    // alert text is built from the Culture strings.
                    await DisplayAlert(Culture.Inspection + " Required", "You need to " + (Culture.Inspect.ToLower()) + " the property first", "OK");
                    vm.IsNavigating = false;
                    return;
                }

                if (vm.Property.ApplyWith2Apply)
                {
                    await TwoApplyService.OpenTwoApplyCustomLink(vm.Property.ID);
                    vm.IsNavigating = false;
                    return;
                }

                if (OpenApplyLink(vm.Property.ApplyLink))
                {
                    vm.IsNavigating = false;
                    return;
                }

                vm.IsNavigating = false;
                isProcessing = true;
                vm.DimmingMenu = true;
                cvProcessing.ShowProcessing(BuildProcessingLayout());
                var success = await App.ApplicationService.EmailPDFApplication(vm.Property.ID);
                if (!success)
                {
                    await Task.Delay(1000);
                }
                cvProcessing.ShowComplete(BuildCompletedProcessingLayout(success));
                isProcessing = false;
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertyReviewPage", "OnApplyClicked", ex);
                vm.IsNavigating = false;
                if (isProcessing)
                {
                    isProcessing = false;
                    CloseProcessingDialog();
                }
            }
        }

        /// <summary>
        /// Compares the enquiry's ShortInspectionStatus with Culture.Inspected. A missing enquiry
        /// or detail gives false. A failed lookup is logged and returns true, so a service error
        /// does not block applying.
        /// </summary>
        private async Task<bool> PropertyInspected()
        {
            try
            {
                var enquiry = await App.EnquiryService.GetEnquiryOnProperty(vm.Property.ID);
                if (enquiry?.EnqDetail?.ShortInspectionStatus == Culture.Inspected)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertyReviewPage", "PropertyInspected", ex);
                return true;
            }
        }

        private bool OpenApplyLink(string applyLink)
        {
            if (string.IsNullOrEmpty(applyLink))
            {
                return false;
            }
            try
            {
                Uri uri = null;
                Uri.TryCreate(applyLink, UriKind.Absolute, out uri);
                if (uri == null)
                {
                    Uri.TryCreate("http://" + applyLink, UriKind.Absolute, out uri);
                }
                if (uri != null)
                {
                    Device.OpenUri(uri);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ProeprtyReviewPage", "OpenApplyLink: " + applyLink, ex);
            }

            return false;
        }

        /// <summary>
        /// Builds the overlay shown while the form is being emailed: a running activity indicator,
        /// a bold Sending title and an explanatory line.
        /// </summary>
        private StackLayout BuildProcessingLayout()
        {
            StackLayout sl = new StackLayout();
            sl.VerticalOptions = LayoutOptions.CenterAndExpand;


            var progress = new ActivityIndicator();
            progress.Color = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
            progress.IsRunning = true;
            progress.IsEnabled = true;
            progress.HorizontalOptions = LayoutOptions.CenterAndExpand;

            sl.Children.Add(progress);

            var lbl = new Label();
            lbl.Text = "Sending";
            lbl.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
            lbl.FontSize = 20;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;

            sl.Children.Add(lbl);

            lbl = new Label();
            lbl.Text = "We're emailing you a copy of the Application Form";
            lbl.TextColor = Colors.DarkGrey;
            lbl.FontSize = 14;
            lbl.HorizontalTextAlignment = TextAlignment.Center;

            sl.Children.Add(lbl);

            return sl;
        }

        /// <summary>
        /// Builds the result overlay. On success it shows an inbox image, and on failure it shows
        /// the message to contact the agent. Both variants end with an OK frame whose tap closes
        /// the dialog.
        /// </summary>
        private StackLayout BuildCompletedProcessingLayout(bool success)
        {
            StackLayout sl = new StackLayout();
            sl.Spacing = 0;

            if (success)
            {
                var img = new Image { Source = "inboxmenu_registered_filled.png", HeightRequest = 50, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.CenterAndExpand };

                sl.Children.Add(img);
            }

            var lbl = new Label();
            lbl.Text = success ? "Success!" : "Form Unavailable!";
            lbl.TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
            lbl.FontSize = 20;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            lbl.Margin = new Thickness(0, 5, 0, 0);

            sl.Children.Add(lbl);

            lbl = new Label();
            lbl.Text = success ? "Please check your email for the Application Form" : "Sorry, we are unable to email you the Application Form. To apply, please contact the agent directly.";
            lbl.TextColor = Colors.DarkGrey;
            lbl.FontSize = 14;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            lbl.Margin = new Thickness(0, 5, 0, 0);

            sl.Children.Add(lbl);


            var lblNotNow = new CustomFrame();
            lblNotNow.BackgroundColor = Color.White;
            lblNotNow.BorderColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
            lblNotNow.Padding = 5;
            lblNotNow.Margin = new Thickness(0, 10, 0, 0);
            lblNotNow.HasShadow = false;
            lblNotNow.WidthRequest = 80;
            lblNotNow.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblNotNow.VerticalOptions = LayoutOptions.EndAndExpand;
            lblNotNow.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => CloseProcessingDialog()) });
            lblNotNow.Content = new Label { Text = "OK", TextColor = Colors.Maroon, FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };


            sl.Children.Add(lblNotNow);

            return sl;
        }

        /// <summary>
        /// Shared by the OK frame, the back button and the OnApplyClicked error path. It hides the
        /// overlay and undims the menu that OnApplyClicked dimmed.
        /// </summary>
        private void CloseProcessingDialog()
        {
            cvProcessing.Hide();
            vm.DimmingMenu = false;
        }
    }
}
