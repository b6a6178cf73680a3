using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace DORDANOR.Global
{
    /// <summary>
    /// Signs texts with an RSA private key given in PEM form (PKCS#1 or PKCS#8).
    /// </summary>
    public class OpenSSL
    {
        private readonly string privateKey;

        public OpenSSL(string privateKey)
        {
            this.privateKey = privateKey;
        }

        /// <summary>
        /// Base64 of the RSA SHA-256 (PKCS#1 v1.5) signature of the UTF-8 text.
        /// </summary>
        public string Sign(string data)
        {
            if (string.IsNullOrEmpty(privateKey))
                throw new CryptographicException("No private key to sign with.");

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(decodePrivateKey(privateKey));
                return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }

        private static RSAParameters decodePrivateKey(string pem)
        {
            byte[] der = Convert.FromBase64String(Regex.Replace(pem, "-----[^-]*-----|\\s", ""));
            int pos = 0;

            int length()
            {
                int len = der[pos++];
                if (len > 0x80)
                {
                    int count = len & 0x7F;
                    for (len = 0; count > 0; count--)
                        len = (len << 8) | der[pos++];
                }
                return len;
            }
            // Steps into a SEQUENCE or OCTET STRING.
            void enter()
            {
                pos++;
                length();
            }
            // Reads the content of the next element and moves past it.
            byte[] next()
            {
                pos++;
                int len = length();
                var value = new byte[len];
                Array.Copy(der, pos, value, 0, len);
                pos += len;
                return value;
            }

            enter();
            next();
            // PKCS#8: the algorithm, then the PKCS#1 key inside an OCTET STRING.
            if (der[pos] == 0x30)
            {
                next();
                enter();
                enter();
                next();
            }
            byte[] n = next(), e = next(), d = next(), p = next(), q = next(), dp = next(), dq = next(), iq = next();
            byte[] modulus = fit(n, 0);
            int half = (modulus.Length + 1) / 2;
            return new RSAParameters
            {
                Modulus = modulus, Exponent = fit(e, 0), D = fit(d, modulus.Length),
                P = fit(p, half), Q = fit(q, half), DP = fit(dp, half), DQ = fit(dq, half), InverseQ = fit(iq, half)
            };
        }

        /// <summary>
        /// Drops the leading zeros of a DER integer and left-pads it to size (0: no padding).
        /// </summary>
        private static byte[] fit(byte[] value, int size)
        {
            int skip = 0;
            while (skip < value.Length - 1 && value[skip] == 0)
                skip++;
            int len = value.Length - skip;
            var result = new byte[Math.Max(size, len)];
            Array.Copy(value, skip, result, result.Length - len, len);
            return result;
        }
    }
}
