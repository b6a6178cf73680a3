/*
 * Turns strings into Base64 ciphertext and back with DES in CFB mode, using one fixed key and IV
 * from createDes. Each call builds and disposes its own DES instance, so nothing is kept between
 * calls. Both methods log any exception and return an empty string, which callers cannot tell
 * apart from the result for empty input.
 */
using System;
using System.Text;
using System.IO;

using System.Security.Cryptography;
using System.Text;

using DORDANOR.Utils.Security.Cryptography;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Security.Cryptography;
using DORDANOR.Utils.Converters;

using DORDANOR.data;

namespace DORDANOR.Controllers.Course
{
    /// <summary>
    /// Cannot use a salt value here, because then we need to enter da salt value into web and like API and then even a decoy in timestamp
    /// </summary>
    internal static class OnlineDataEncryptor
    {
        /// <summary>
        /// Encrypts a message.
        /// </summary>
        public static string EncryptData(string data)
        {
            // Null or empty input returns an empty string before any cipher is created;
            // DecryptData does the same.
            if (string.IsNullOrEmpty(data))
                return string.Empty;

            try
            {
                using (var des = createDes())
                    return SymmetricEncryption.Encrypt(des, data, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Txt.logException(e);
            }

            return string.Empty;
        }

        public static string DecryptData(string base64Data)
        {
            if (string.IsNullOrEmpty(base64Data))
                return string.Empty;

            using (var des = createDes())
            {
                try
                {
                    var m = SymmetricEncryption.Decrypt(des, base64Data, Encoding.UTF8);
                    // Trailing NUL characters in the decrypted text are removed, so a result like
                    // "abc\0\0" comes back as "abc".
                    if (m.EndsWith("\0"))
                        m = m.TrimEnd('\0');

                    return m;
                }
                catch (Exception e)
                {
                    Txt.logException(e);
                }
            }
                
            return string.Empty;
        }

        private static DES createDes()
        {
            var des    = DES.Create();
            // Both byte arrays are 8 bytes long, the key size and block size DES requires; other
            // lengths would make these setters throw.
            des.IV     = Encoding.UTF8.GetBytes("IV_PLACE");
            des.Key    = Encoding.UTF8.GetBytes("KEYPLACE");
            des.Mode   = CipherMode.CFB;
            return des;
        }
    }
}
