namespace TorreLor.Model
{
    /// <summary>
    /// No values are explicit. Authorized is 0, so an unset state reads as Authorized, and Unknown
    /// is 3.
    /// </summary>
    public enum AppleSignInCredentialState
    {
        /// <summary>
        /// Apple has authorized the user and has provided valid credentials.
        /// </summary>
        Authorized,

        /// <summary>
        /// Apple revoked authorization for the user. This normally happens when the user taps Stop Using Apple ID, but in rare occasions happens via the website or iOS settings. 
        /// If revoked you should reset your login flow.
        /// </summary>
        Revoked,

        /// <summary>
        /// The account associated with the apple id is not found, needs more logging
        /// </summary>
        NotFound,

        /// <summary>
        /// error
        /// </summary>
        Unknown
    }
}
