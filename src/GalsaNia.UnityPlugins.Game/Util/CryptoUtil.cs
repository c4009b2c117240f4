using System;
using System.Text;
using System.Security.Cryptography;

namespace GalsaNia.UnityPlugins.Game.Util
{
    /// <summary>
    /// Symmetric encryption keyed by a password string; data must be decrypted with the same key
    /// string it was encrypted with.
    /// </summary>
    public class CryptoUtil
    {
        /// <summary>
        /// Encrypt content with key and return the base64 encoded encrypted string.
        /// </summary>
        public static string Encrypt(string content, string key)
        {
            UTF8Encoding utf = new System.Text.UTF8Encoding();
            byte[] bytes = utf.GetBytes(content);
            byte[] encryptedBytes = Encrypt(bytes, key);
            string encValue = Convert.ToBase64String(encryptedBytes);

            return encValue;
        }

        /// <summary>
        /// Decrypt the base64 encoded content with key and return the decrypted string.
        /// </summary>
        public static string Decrypt(string content, string key)
        {
            System.Text.UTF8Encoding utf = new System.Text.UTF8Encoding();
            // Throws FormatException when the content is not valid base64.
            byte[] encryptedBytes = Convert.FromBase64String(content);
            byte[] bytes = Decrypt(encryptedBytes, key);
            return utf.GetString(bytes);
        }

        /// <summary>
        /// Encrypt content with key and return the encrypted bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] content, string key)
        {
            ICryptoTransform enc = GetAlgorithm(key).CreateEncryptor();
            byte[] encryptedBytes = enc.TransformFinalBlock(content, 0, content.Length);

            return encryptedBytes;
        }

        /// <summary>
        /// Decrypt content with key and return the decrypted bytes.
        /// </summary>
        public static byte[] Decrypt(byte[] content, string key)
        {
            ICryptoTransform dec = GetAlgorithm(key).CreateDecryptor();
            // A wrong key normally makes the padding check fail with a CryptographicException
            // rather than returning garbage.
            byte[] bytes = dec.TransformFinalBlock(content, 0, content.Length);

            return bytes;
        }

        /// <summary>
        /// The salt and IV are constants, so changing either one makes everything encrypted earlier
        /// undecryptable.
        /// </summary>
        private static SymmetricAlgorithm GetAlgorithm(string key)
        {
            PasswordDeriveBytes keyDeriver = new PasswordDeriveBytes(key, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));

            //AES
            RijndaelManaged algorithm = new RijndaelManaged();
            algorithm.Key = keyDeriver.GetBytes(32); // 256bit
            // The IV must be exactly 16 bytes to match the 128-bit block size.
            algorithm.IV = Encoding.UTF8.GetBytes("IV_PLACEHOLDER__"); //128bit
            algorithm.Mode = CipherMode.CBC;

            return algorithm;
        }
    }
}
