/*
 * API region; None is -1, so the default value zero means Australia.
 */
namespace TorreLor.Model
{
    public enum APILocation
    {
        None = -1,
        Australia = 0,
        UK = 1
    }
}
