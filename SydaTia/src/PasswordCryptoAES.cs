/*
 * Converts a string to Base64 AES ciphertext and back, using a key built from a fixed string
 * literal with ECB mode and PKCS7 padding. Both directions return null for null or empty input and
 * an empty string when any step throws.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace SydaTia
{
    class PasswordCryptoAES
    {
        public static String Encrypt(String toEncrypt)
        {
            try
            {
                if (String.IsNullOrEmpty(toEncrypt))
                {
                    return null;
                }

                using (var aes = Aes.Create())
                {
                    // Decrypt must build the same key bytes from the same literal. The AES key
                    // size follows from the UTF-8 byte length of that literal.
                    aes.Key = UnicodeEncoding.UTF8.GetBytes("PLACEHOLDERKEY16");
                    // ECB uses no IV, so the same input always gives the same output and Decrypt
                    // needs nothing but the ciphertext.
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;

                    using (var encryptor = aes.CreateEncryptor())
                    {
                        byte[] toEncryptedArray = UnicodeEncoding.UTF8.GetBytes(toEncrypt);
                        var encrypted = encryptor.TransformFinalBlock(toEncryptedArray, 0, toEncryptedArray.Length);
                        // For example, "abc" is 3 bytes, which PKCS7 pads to one 16-byte block,
                        // and the Base64 form of 16 bytes is 24 characters.
                        return Convert.ToBase64String(encrypted, 0, encrypted.Length);
                    }
                }
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        public static String Decrypt(String strEncrypted)
        {
            try
            {
                if (String.IsNullOrEmpty(strEncrypted))
                {
                    return null;
                }

                using (var aes = Aes.Create())
                {
                    aes.Key = UnicodeEncoding.UTF8.GetBytes("PLACEHOLDERKEY16");
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;

                    using (var decryptor = aes.CreateDecryptor())
                    {
                        // Text that is not valid Base64, or whose padding does not check out after
                        // decryption, throws and ends in the empty-string return.
                        byte[] encryptedArray = Convert.FromBase64String(strEncrypted);
                        var decrypted = decryptor.TransformFinalBlock(encryptedArray, 0, encryptedArray.Length);
                        return UnicodeEncoding.UTF8.GetString(decrypted);
                    }
                }
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
}
