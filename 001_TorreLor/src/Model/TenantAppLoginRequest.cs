/*
 * Holds encrypted login data, which is set once through the constructor and is read-only after
 * that.
 */
namespace TorreLor.Model {
    public class TenantAppLoginRequest {
        public string EncryptedData { get; }

        public TenantAppLoginRequest(string encryptedData) {
            EncryptedData = encryptedData;
        }
    }
}
