/*
 * Trigger action that recolours the button it fires on by copying the configured BackgroundColor
 * and TextColor onto it.
 */
using Xamarin.Forms;

namespace TorreLor.Extensions
{
    public partial class ButtonPressedTrigger : TriggerAction<Button>
    {
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }

        protected override void Invoke(Button sender)
        {
            sender.BackgroundColor = BackgroundColor;
            sender.TextColor = TextColor;
        }
    }
}
