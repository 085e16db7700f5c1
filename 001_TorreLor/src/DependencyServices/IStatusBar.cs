/*
 * Sets the status bar tint; passing true selects the dark tint.
 */
namespace TorreLor.DependencyServices
{
    public interface IStatusBar
    {
        void SetStatusBarColor(bool darkStatusBarTint);
    }
}
