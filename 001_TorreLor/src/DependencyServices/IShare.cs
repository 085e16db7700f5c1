/*
 * Share contract: shares text, shares text with image bytes, and sends an invite, all
 * asynchronously.
 */
using System.Threading.Tasks;

namespace TorreLor.DependencyServices
{
    public interface IShare
    {
        Task ShareText(string title, string message);

        Task ShareImage(string title, string message, byte[] imageData);

        Task Invite();
    }
}
