/*
 * External sign-in providers numbered from 1; the value zero matches no member.
 */
namespace TorreLor.Model
{
    public enum IdentityProviderType
    {
        Facebook = 1,
        Apple = 2
    }
}
