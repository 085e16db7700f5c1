/*
 * Encrypts and decrypts bytes and UTF-8 text with Rijndael, using a key and initialization vector
 * that are both derived from the same keyphrase. Each public method builds a fresh key and vector,
 * creates an encryptor or decryptor, and sends the data through Transform, which writes it through
 * a CryptoStream into memory. Text travels as Base64. Decryption failures and cryptographic errors
 * in Transform come back as an empty array or empty string, not as exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using TorreLor.DependencyServices;

namespace TorreLor.Droid.DependencyServices
{
    public class EncryptionUtilities : IEncryptionUtilities
    {
        /// <summary>
        /// Exceptions from key derivation or cipher setup are not caught here. A
        /// CryptographicException inside Transform yields an empty array.
        /// </summary>
        public byte[] Encrypt(byte[] unencryptedBytes, string keyphrase)
        {
            byte[] key = GetKeyFromKeyphrase(keyphrase);
            byte[] vector = GetVectorFromKeyphrase(keyphrase);

            RijndaelManaged rm = new RijndaelManaged();
            ICryptoTransform encryptor = rm.CreateEncryptor(key, vector);

            return Transform(unencryptedBytes, encryptor);
        }
        /// <summary>
        /// The text is encoded as UTF-8 and the ciphertext is returned as Base64, which is the form
        /// DecryptText expects.
        /// </summary>
        public string EncryptText(string unencryptedText, string keyphrase)
        {
            byte[] key = GetKeyFromKeyphrase(keyphrase);
            byte[] vector = GetVectorFromKeyphrase(keyphrase);

            RijndaelManaged rm = new RijndaelManaged();
            ICryptoTransform encryptor = rm.CreateEncryptor(key, vector);

            UTF8Encoding encoder = new UTF8Encoding();
            byte[] unencrypted = encoder.GetBytes(unencryptedText);
            byte[] encrypted = Transform(unencrypted, encryptor);
            return Convert.ToBase64String(encrypted);
        }
        /// <summary>
        /// Any exception is logged and turned into an empty array, so callers cannot tell a failed
        /// decryption from an empty plaintext.
        /// </summary>
        public byte[] Decrypt(byte[] encryptedBytes, string keyphrase)
        {
            try
            {
                byte[] key = GetKeyFromKeyphrase(keyphrase);
                byte[] vector = GetVectorFromKeyphrase(keyphrase);

                RijndaelManaged rm = new RijndaelManaged();
                ICryptoTransform decryptor = rm.CreateDecryptor(key, vector);

                return Transform(encryptedBytes, decryptor);
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return new byte[0];
            }
        }

        /// <summary>
        /// Null or empty input, invalid Base64, or any other exception all give an empty string.
        /// </summary>
        public string DecryptText(string encryptedText, string keyphrase)
        {
            if(string.IsNullOrEmpty(encryptedText))
            { 
                return ""; 
            }
            try
            {
                byte[] key = GetKeyFromKeyphrase(keyphrase);
                byte[] vector = GetVectorFromKeyphrase(keyphrase);

                RijndaelManaged rm = new RijndaelManaged();
                ICryptoTransform decryptor = rm.CreateDecryptor(key, vector);

                UTF8Encoding encoder = new UTF8Encoding();

                byte[] encrypted = Convert.FromBase64String(encryptedText);
                byte[] decrypted = Transform(encrypted, decryptor);
                string plainText = encoder.GetString(decrypted);
                // If the plaintext begins with the keyphrase, that prefix is removed. Otherwise
                // the text is returned unchanged.
                if (plainText.StartsWith(keyphrase))
                {
                    plainText = plainText.Substring(keyphrase.Length);
                }
                return plainText;
            }
            catch (Exception)
            {
                return "";
            }
        }

        byte[] Transform(byte[] buffer, ICryptoTransform transform)
        {
            try
            {
                MemoryStream outputStream = new MemoryStream();
                // Disposing the CryptoStream flushes the final padded block into outputStream, so
                // the stream must be closed before ToArray is read.
                using (CryptoStream cs = new CryptoStream(outputStream, transform, CryptoStreamMode.Write))
                {
                    cs.Write(buffer, 0, buffer.Length);
                }
                return outputStream.ToArray();
            }
            catch (CryptographicException ex)
            {
                // A wrong key or bad padding on decrypt typically ends up here.
                System.Console.WriteLine(ex.Message);
                return new byte[0];
            }
        }

        /// <summary>
        /// Copies up to 32 ASCII bytes of the keyphrase, then fills the rest with '*'.
        /// </summary>
        byte[] GetKeyFromKeyphrase(string keyphrase)
        {
            byte[] bKeyphrase = Encoding.ASCII.GetBytes(keyphrase);
            byte[] key = new byte[32];
            for (int i = 0; i < bKeyphrase.Length && i < 32; i++)
            {
                key[i] = bKeyphrase[i];
            }
            // Filling starts at the last copied index, so for "abc" the key is 'a','b' followed by
            // 30 '*'. When the keyphrase is longer than 32 bytes, this loop does not run.
            for(int i = bKeyphrase.Length -1; i < 32; i++)
            {
                key[i] = (byte)'*';
            }
            return key;
        }

        /// <summary>
        /// Takes up to 16 keyphrase bytes in reverse order, then pads with '*'.
        /// </summary>
        byte[] GetVectorFromKeyphrase(string keyphrase)
        {
            byte[] bKeyphrase = Encoding.ASCII.GetBytes(keyphrase);
            byte[] vector = new byte[16];
            for(int i =0; i< bKeyphrase.Length && i < 16; i++)
            {
                vector[i] = bKeyphrase[bKeyphrase.Length - i - 1];
            }
            // For "abc" the reversed copy gives 'c','b','a'. Filling from index 2 then replaces
            // 'a', which leaves 'c','b' followed by 14 '*'.
            for(int i = bKeyphrase.Length - 1; i < 16; i++)
            {
                vector[i] = (byte)'*';
            }
            return vector;
        }
    }
}
