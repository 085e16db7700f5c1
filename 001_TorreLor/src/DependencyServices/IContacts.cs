/*
 * Asynchronously reads the device's contacts into a list of ContactLists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreLor.Model;

namespace TorreLor.DependencyServices
{
    public interface IContacts
    {
        Task<List<ContactLists>> GetDeviceContactsAsync();
    }
}
