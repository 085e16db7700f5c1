/*
 * Edit flow steps in order: ConfirmDetails 0, EnterMobile 1, EnterCode 2.
 */
namespace TorreLor.Model
{
    public enum EditDetailsTab
    {
        ConfirmDetails = 0,
        EnterMobile = 1,
        EnterCode = 2,
    }
}
