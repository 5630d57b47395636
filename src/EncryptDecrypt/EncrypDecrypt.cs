/*
 * Encrypts strings to Base64 text and back with DES, using the EVMELIO_ENCRYPTION_KEY environment
 * variable (or a built-in fallback when it is unset) as the key, plus a fixed IV. Encrypt goes
 * from UTF-8 bytes through DES to Base64, and Decrypt runs those steps in reverse. Text
 * round-trips only when both sides share the key and the IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvmeLio.EncryptDecrypt
{
    public class EncrypDecrypt : IEncrypDecrypt
    {
        #region Fields

        private byte[] key = new byte[0];
        /// <summary>
        /// DES works on 8-byte blocks, so the IV is 8 bytes, and changing it makes earlier
        /// ciphertext undecryptable.
        /// </summary>
        private readonly byte[] IV = new byte[8] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
        private readonly string EncryptionKey = Environment.GetEnvironmentVariable("EVMELIO_ENCRYPTION_KEY") ?? "CHANGEME";

        #endregion

        #region Methods

        /// <summary>
        /// Decrypt
        /// </summary>
        /// <param name="stringToDecrypt">string to decrypt</param>
        /// <returns>The decrypted text</returns>
        public string Decrypt(string stringToDecrypt)
        {
            byte[] inputByteArray = new byte[stringToDecrypt.Length + 1];
            // DES needs an 8-byte key, so the key text must encode to exactly 8 UTF-8 bytes or
            // creating the transform throws.
            key = Encoding.UTF8.GetBytes(EncryptionKey);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            inputByteArray = Convert.FromBase64String(stringToDecrypt);

            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);

            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // With a wrong key or altered data, removing the padding here throws
            // CryptographicException.
            cs.FlushFinalBlock();

            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Encrypt
        /// </summary>
        /// <param name="stringToEncrypt">string to encrypt</param>
        /// <returns>The encrypted text</returns>
        public string Encrypt(string stringToEncrypt)
        {
            key = Encoding.UTF8.GetBytes(EncryptionKey);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);

            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);

            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock adds PKCS7 padding, the provider default. A 5-byte input becomes 8
            // bytes and 12 Base64 characters, while an 8-byte input becomes 16 bytes and 24
            // characters.
            cs.FlushFinalBlock();

            return Convert.ToBase64String(ms.ToArray());
        }

        #endregion
    }

}
