using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreLor.Behaviors
{
    /// <summary>
    /// Runs Command with the Entry's text once the user has stopped typing for a second; each
    /// keystroke restarts the wait, so a search fires once per pause rather than per letter.
    /// </summary>
    public class UserStoppedTypingBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(UserStoppedTypingBehavior));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        const int stoppedTypingTimeThreshold = 1000;

        CancellationTokenSource tokenSource;

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            // Behaviors do not inherit the binding context, so the entry's is used for the
            // Command binding.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            bindable.TextChanged -= OnTextChanged;
            tokenSource?.Cancel();
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender).BindingContext;
        }

        async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            tokenSource?.Cancel();
            var token = (tokenSource = new CancellationTokenSource()).Token;

            try
            {
                await Task.Delay(stoppedTypingTimeThreshold, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            var text = e.NewTextValue;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!token.IsCancellationRequested && Command != null && Command.CanExecute(text))
                {
                    Command.Execute(text);
                }
            });
        }
    }
}
