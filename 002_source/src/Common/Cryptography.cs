/*
 * Encrypts and decrypts strings with Rijndael, packing everything needed to decrypt into one
 * Base64 string. Encrypt makes a fresh random key and IV on each call and lays the bytes out as
 * key, then ciphertext, then IV. Decrypt splits a string by that layout, taking a 32-byte key from
 * the front and a 16-byte IV from the end, so it can only read strings produced by Encrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BraleTo.SharePoint.PeopleDirectory.Common
{
    /// <summary>
    /// Provides method to manipulate Cryptography.
    /// </summary>
    internal class Cryptography
    {
        /// <summary>
        /// Encrypts the text.
        /// </summary>
        /// <param name="content">The text to encrypt.</param>
        /// <returns>Encrypted text.</returns>
        internal static string Encrypt(string content)
        {
            byte[] key;
            byte[] iv;

            // Text is encoded as UTF-8, which Decrypt reverses.
            byte[] toEncrypt = UnicodeEncoding.UTF8.GetBytes(content);

            try
            {
                byte[] encrypted;

                using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
                {
                    // A new key and IV per call means encrypting the same text twice gives
                    // different output.
                    rijndaelManaged.GenerateKey();
                    rijndaelManaged.GenerateIV();
                    key = rijndaelManaged.Key;
                    iv = rijndaelManaged.IV;
                    rijndaelManaged.Key = key;
                    rijndaelManaged.IV = iv;
                    using (ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor(key, iv))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                            {
                                cs.Write(toEncrypt, 0, toEncrypt.Length);
                                // FlushFinalBlock writes the padded last block, so the memory
                                // stream holds the whole ciphertext before it is copied out.
                                cs.FlushFinalBlock();
                                encrypted = ms.ToArray();

                                // With the default 32-byte key and 16-byte IV, a 5-byte input pads
                                // to one 16-byte block and the packed array is 32 + 16 + 16 = 64
                                // bytes, or 88 Base64 characters.
                                byte[] combinedIvKeyEncrypted = new byte[encrypted.Length + key.Length + iv.Length];

                                key.CopyTo(combinedIvKeyEncrypted, 0);
                                encrypted.CopyTo(combinedIvKeyEncrypted, key.Length);
                                iv.CopyTo(combinedIvKeyEncrypted, key.Length + encrypted.Length);

                                string result = Convert.ToBase64String(combinedIvKeyEncrypted);

                                return result;
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Decrypts the content.
        /// </summary>
        /// <param name="content">The content to decrypt.</param>
        /// <returns>Decrypted text.</returns>
        internal static string Decrypt(string content)
        {
            // Null or empty input returns an empty string instead of reaching Base64 decoding.
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }

            byte[] key = new byte[32];
            byte[] iv = new byte[16];

            byte[] combined = Convert.FromBase64String(content);
            // The ciphertext length is the total minus the 48 bytes of key and IV; input shorter
            // than 48 bytes gives a negative size and throws here.
            byte[] encrypted = new byte[combined.Length - (key.Length + iv.Length)];

            key = Utilities.ExtractBytes(combined, 0, key.Length);
            iv = Utilities.ExtractBytes(combined, combined.Length - iv.Length, iv.Length);
            encrypted = Utilities.ExtractBytes(combined, key.Length, combined.Length - iv.Length - key.Length);

            using (MemoryStream ms = new MemoryStream(encrypted))
            {
                using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
                {
                    using (ICryptoTransform decryptor = rijndaelManaged.CreateDecryptor(key, iv))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        {
                            byte[] fromEncrypt = new byte[encrypted.Length];
                            // The buffer is sized to the ciphertext, which is at least as long as
                            // the plaintext, so unused trailing bytes stay zero and are trimmed as
                            // null characters below.
                            cs.Read(fromEncrypt, 0, encrypted.Length);

                            string result = UnicodeEncoding.UTF8.GetString(fromEncrypt);

                            return result.TrimEnd(new char[] { '\0' });
                        }
                    }
                }
            }
        }
    }
}
