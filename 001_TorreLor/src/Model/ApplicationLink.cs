/*
 * Application channel; the default value zero selects ApplyLink.
 */
namespace TorreLor.Model
{
    public enum ApplicationLink
    {
        ApplyLink = 0, //FENLATIA Profile
        OneForm = 1,
        TRA = 2
    }
}
