namespace Braremex.Licensing.Common
{
    /// <summary>
    /// Implementations pair the two methods: text from Encrypt decrypts only with the same key and
    /// password that produced it.
    /// </summary>
    public interface IDataEncryptor
    {
        /// <summary>
        /// Encrypts a string with a salted key and a password
        /// </summary>
        /// <param name="clearText"></param>
        /// <param name="key"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        string Encrypt(string clearText, string key, string password);

        /// <summary>
        /// Decrypts a string with a salted key and a password
        /// </summary>
        /// <param name="encryptedText"></param>
        /// <param name="key"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        string Decrypt(string encryptedText, string key, string password);
    }
}
