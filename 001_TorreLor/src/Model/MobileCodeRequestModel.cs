using System;

namespace TorreLor.Model
{
    /// <summary>
    /// Mobile code generation request model.
    /// </summary>
    public class MobileCodeRequestModel
    {
        /// <summary>
        /// User mobile
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// Mobile platform
        /// </summary>
        public TenantAppPlatform Platform { get; set; }

        /// <summary>
        /// App token.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Generated RFC 2104 hash signature.
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// HMAC-SHA256 over mobile, platform name and token joined by newlines, returned as Base64.
        /// The receiver must build the same string in the same order, and a null field becomes an
        /// empty segment.
        /// </summary>
        internal string GenerateSignature(string key)
        {
            using (var hasher = new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes(key)))
            {
                var unsigned = $"{Mobile}\n{Platform}\n{Token}";
                var unsignedBytes = System.Text.Encoding.UTF8.GetBytes(unsigned);
                return System.Convert.ToBase64String(hasher.ComputeHash(unsignedBytes));
            }
        }
    }
}
