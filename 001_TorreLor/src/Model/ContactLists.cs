/*
 * Holds a contact's display name and number as two plain strings.
 */
namespace TorreLor.Model
{
    public class ContactLists
    {
        public string DisplayName { get; set; }

        public string ContactNumber { get; set; }
    }
}
