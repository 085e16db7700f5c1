/*
 * Behavior that forwards a PropertyImageView's OnPropertyUpdated event to a bindable Command,
 * subscribing when attached and unsubscribing when detached so the handler is not left on the
 * view.
 */
using TorreLor.View.ContentViews;
using Xamarin.Forms;

namespace TorreLor.Extensions
{
    public class InvokeCommandPropertyImageView : Behavior<PropertyImageView>
    {
        /// <summary>
        /// Command to be triggered when the associated event is fired
        /// </summary>
        /// <value>The command.</value>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                propertyName: "Command",
                returnType: typeof(Command),
                declaringType: typeof(InvokeCommandPropertyImageView),
                defaultValue: default(Command));

        /// <summary>
        /// Backed by CommandProperty so it can be set through data binding.
        /// </summary>
        public Command Command
        {
            get { return (Command)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(PropertyImageView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.OnPropertyUpdated += OnPropertyUpdated;
        }

        protected override void OnDetachingFrom(PropertyImageView bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.OnPropertyUpdated -= OnPropertyUpdated;
        }

        /// <summary>
        /// The view itself is passed as both the CanExecute and the Execute parameter, the
        /// removeProperty flag is not forwarded, and a null Command makes the event a no-op.
        /// </summary>
        private void OnPropertyUpdated(object sender, bool removeProperty)
        {
            if (Command == null)
            {
                return;
            }

            if (Command.CanExecute(sender))
            {
                Command.Execute(sender);
            }
        }
    }
}
