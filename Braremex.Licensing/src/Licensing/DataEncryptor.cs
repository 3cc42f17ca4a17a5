/*
 * Encrypts and decrypts strings with AES. Both the key and the IV are derived from the password
 * with Rfc2898DeriveBytes, using the UTF-16 bytes of the key string as salt. Encrypt turns UTF-16
 * text into Base64 ciphertext and Decrypt reverses it, so a value round-trips only when both calls
 * get the same key and password.
 */
using Braremex.Licensing.Common;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Braremex.Licensing
{
    ///<inheritdoc/>
    public class DataEncryptor : IDataEncryptor
    {
        public string Encrypt(string clearText, string key, string password)
        {
            // Whitespace-only input is rejected, as well as null or empty.
            if (string.IsNullOrWhiteSpace(clearText))
            {
                throw new ArgumentException("clearText cannot be empty", nameof(clearText));
            }

            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key cannot be empty", nameof(key));
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentNullException("password cannot be empty", nameof(password));
            }
            // Short keys are padded to four characters so the UTF-16 salt is at least the 8 bytes
            // Rfc2898DeriveBytes requires; for example, "ab" becomes "ab  ", which gives 8 salt
            // bytes.
            if (key.Length < 4)
            {
                key = key.PadRight(4);
            }

            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            byte[] saltBytes = Encoding.Unicode.GetBytes(key);

            string encryptedString;
            using (Aes encryptor = Aes.Create())
            {
                // Key and IV come from one derived byte stream in call order: the first 32 bytes
                // form the AES-256 key and the next 16 form the IV, so reordering these calls
                // changes both.
                var pdb = new Rfc2898DeriveBytes(password, saltBytes);
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                // Decrypt must use the same ANSI X9.23 padding, or removing the padding fails.
                encryptor.Padding = PaddingMode.ANSIX923;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing flushes the final padded block into ms; ToArray still works
                        // after ms is closed along with it.
                        cs.Close();
                    }
                    encryptedString = Convert.ToBase64String(ms.ToArray());
                }
            }
            return encryptedString;
        }

        public string Decrypt(string encryptedText, string key, string password)
        {
            if (string.IsNullOrWhiteSpace(encryptedText))
            {
                throw new ArgumentException("encryptedText cannot be empty", nameof(encryptedText));
            }

            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key cannot be empty", nameof(key));
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentNullException("password cannot be empty", nameof(password));
            }
            if (key.Length < 4)
            {
                key = key.PadRight(4);
            }

            // Text that is not valid Base64 throws a FormatException here, before any decryption.
            byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
            byte[] saltBytes = Encoding.Unicode.GetBytes(key);

            string clearText;
            using (Aes encryptor = Aes.Create())
            {
                // This derivation must mirror Encrypt exactly so that the same password and salt
                // reproduce the same key and IV.
                var pdb = new Rfc2898DeriveBytes(password, saltBytes);
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                encryptor.Padding = PaddingMode.ANSIX923;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms,
                        encryptor.CreateDecryptor(encryptor.Key, encryptor.IV), CryptoStreamMode.Write))
                    {
                        cs.Write(encryptedBytes, 0, encryptedBytes.Length);
                        // Closing processes the final block and strips the padding; a wrong key or
                        // password can throw a CryptographicException here.
                        cs.Close();
                    }
                    // The bytes are decoded as UTF-16, matching Encrypt's Encoding.Unicode.
                    clearText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }
            return clearText;
        }
    }
}
