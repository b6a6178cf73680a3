using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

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

            // A PKCS#1 key is read as a key pair, a PKCS#8 key as the private key alone.
            object pem = new PemReader(new StringReader(privateKey)).ReadObject();
            var key = pem is AsymmetricCipherKeyPair pair ? pair.Private : (AsymmetricKeyParameter)pem;
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, key);
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }
    }
}
