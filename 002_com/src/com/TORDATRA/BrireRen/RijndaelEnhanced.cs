using System;
using System.Security.Cryptography;
using System.Text;

namespace com.TORDATRA.BrireRen
{
    /// <summary>
    /// Symmetric encryption of the passwords in settings.xml: AES (Rijndael with 128-bit blocks)
    /// in CBC mode, the key derived from the pass phrase, the 16-character init vector used as IV
    /// and salt. Encrypt gives Base64 text, Decrypt takes it.
    /// </summary>
    class RijndaelEnhanced
    {
        private readonly byte[] m_Key;
        private readonly byte[] m_IV;

        public RijndaelEnhanced(string passPhrase, string initVector)
        {
            m_IV = Encoding.ASCII.GetBytes(initVector);
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(passPhrase, m_IV, 1000))
                m_Key = derive.GetBytes(32);
        }

        public string Encrypt(string plainText)
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            using (RijndaelManaged rijndael = new RijndaelManaged())
            using (ICryptoTransform encryptor = rijndael.CreateEncryptor(m_Key, m_IV))
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }

        public string Decrypt(string cipherText)
        {
            byte[] cipher = Convert.FromBase64String(cipherText);
            using (RijndaelManaged rijndael = new RijndaelManaged())
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor(m_Key, m_IV))
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
        }
    }
}
