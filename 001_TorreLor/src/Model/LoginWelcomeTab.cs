/*
 * Welcome sub-tabs; None is zero, then SelectCountry, Biometrics and SignUp follow as 1 to 3.
 */
namespace TorreLor.Model
{
    public enum LoginWelcomeTab
    {
        None = 0,
        SelectCountry,
        Biometrics,
        SignUp
    }
}
