/*
 * Login steps in order: Welcome 0, EnterMobile 1, EnterCode 2.
 */
namespace TorreLor.Model
{
    public enum LoginTab
    {
        Welcome = 0,
        EnterMobile,
        EnterCode
    }
}
