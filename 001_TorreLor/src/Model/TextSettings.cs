/*
 * Holds shared display text, such as the prompt for Early Bird notifications.
 */
namespace TorreLor.Model
{
    public static class TextSettings {
        public static string EarlyBirdNotifyText = "Notify me about new Early Bird properties";
    }
}
