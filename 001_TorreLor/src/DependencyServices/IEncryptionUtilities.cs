/*
 * Declares byte and text encryption and decryption, each keyed by a passphrase, for platform
 * implementations.
 */
namespace TorreLor.DependencyServices
{
    public interface IEncryptionUtilities
    {
        byte[] Encrypt(byte[] unencryptedBytes, string keyphrase);
        string EncryptText(string unencryptedText, string keyphrase);
        byte[] Decrypt(byte[] encryptedBytes, string keyphrase);
        string DecryptText(string encryptedText, string keyphrase);
    }
}
