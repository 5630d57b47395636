namespace EvmeLio.EncryptDecrypt
{
    /// <summary>
    /// Encrypt Or Decrypt Data
    /// </summary>
    public interface IEncrypDecrypt
    {
        /// <summary>
        /// Encrypt
        /// </summary>
        /// <param name="stringToEncrypt">string to encrypt</param>
        /// <returns>The encrypted text</returns>
        string Encrypt(string stringToEncrypt);

        /// <summary>
        /// Decrypt
        /// </summary>
        /// <param name="stringToDecrypt">string to decrypt</param>
        /// <returns>The decrypted text</returns>
        string Decrypt(string stringToDecrypt);
    }
}
