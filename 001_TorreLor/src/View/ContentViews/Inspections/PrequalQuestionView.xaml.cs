/*
 * A list cell that turns a tap anywhere on its main stack into an action on the input control
 * chosen by the question-type text held in a label.
 */
using TorreLor.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Inspections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrequalQuestionView : ViewCell
    {
        public PrequalQuestionView()
        {
            InitializeComponent();

            // Gestures are attached only after InitializeComponent, because the named controls
            // used in the tap handler are assigned while the XAML loads.
            AddGestures();
        }

        private void AddGestures()
        {
            MainStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    try
                    {
                        // Any other text, null included, matches no case, so the tap does nothing.
                        switch (lblQuestionType.Text)
                        {
                            case "Dropdown":
                                bpPropertyList.Focus();
                                break;
                            case "Checkbox":
                                // Runs the button's bound command with a null parameter, so
                                // tapping the row has the same effect as that command.
                                btnChecked.Command.Execute(null);
                                break;
                            case "TextMultiline":
                                ceMultiline.Focus();
                                break;
                            case "TextSingleLine":
                                ceSingleLine.Focus();
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors, such as the button having no command, are logged instead of
                        // leaving the tap handler.
                        Logger.LogError(nameof(PrequalQuestionView), nameof(AddGestures), e);
                    }
                })
            });
        }
    }
}
