using System;
using System.Security.Cryptography;
using System.Text;

namespace DORDANOR.Utils.Security.Cryptography {
    /// <summary>
    /// Text encryption with a ready-made algorithm (key, IV, mode and padding as set on it).
    /// </summary>
    public static class SymmetricEncryption {
        /// <summary>
        /// Returns the cipher text as Base64.
        /// </summary>
        public static string Encrypt(SymmetricAlgorithm alg, string plain, Encoding enc) {
            byte[] data = enc.GetBytes(plain);
            using (ICryptoTransform t = alg.CreateEncryptor())
                return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
        }

        public static string Decrypt(SymmetricAlgorithm alg, string base64, Encoding enc) {
            byte[] data = Convert.FromBase64String(base64);
            using (ICryptoTransform t = alg.CreateDecryptor())
                return enc.GetString(t.TransformFinalBlock(data, 0, data.Length));
        }
    }
}
