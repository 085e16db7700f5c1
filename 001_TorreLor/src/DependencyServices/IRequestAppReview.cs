/*
 * Platform contract that asks for an app review prompt to be shown.
 */
namespace TorreLor.DependencyServices
{
    public interface IRequestAppReview
    {
        void RequestReview();
    }
}
