/*
 * Shows a toast message to the user, with either a long or a short duration.
 */
namespace TorreLor.DependencyServices
{
    public interface IToastMessage
    {
        void LongAlert(string message);

        void ShortAlert(string message);
    }
}
