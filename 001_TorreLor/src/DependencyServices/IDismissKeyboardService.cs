/*
 * Platform contract that hides the on-screen keyboard when it is called.
 */
namespace TorreLor.DependencyServices
{
    public interface IDismissKeyboardService
    {
        void DismissKeyboard();
    }
}
