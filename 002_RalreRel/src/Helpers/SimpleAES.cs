using System;
using System.Security.Cryptography;
using System.Text;

namespace RalreRel.Helpers
{
    /// <summary>
    /// Reversible AES encryption with a fixed key and IV, so that a saved text decrypts after a
    /// restart. The cipher text is Base64.
    /// </summary>
    public class SimpleAES
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("RalreRel.SimpleAES.Key"));
        private static readonly byte[] Vector = MD5.HashData(Encoding.UTF8.GetBytes("RalreRel.SimpleAES.Vector"));

        public string EncryptToString(string parText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] bytes = Encoding.UTF8.GetBytes(parText);
                return Convert.ToBase64String(aes.EncryptCbc(bytes, Vector));
            }
        }

        /// <summary>
        /// Throws for a text that does not decrypt.
        /// </summary>
        public string DecryptString(string parEncrypted)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(parEncrypted), Vector));
            }
        }
    }
}
