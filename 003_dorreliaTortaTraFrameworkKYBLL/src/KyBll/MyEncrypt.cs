/*
 * DES-encrypts UTF-8 text to Base64 and back, using the first eight key characters as both key and
 * IV. Decryption returns its input unchanged on any exception: text that is not Base64, a bad key
 * or a failed decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KyBll
{
    /// <summary>
    /// DES 加解密, 8 位密钥, 密文为 Base64
    /// </summary>
    public class MyEncrypt
    {
        public static string EncryptDES(string encryptString, string encryptKey)
        {
            byte[] input = Encoding.UTF8.GetBytes(encryptString);
            return Convert.ToBase64String(Transform(input, encryptKey, true));
        }

        //不是密文的文本 (如空的默认值) 原样返回
        public static string DecryptDES(string decryptString, string decryptKey)
        {
            try
            {
                byte[] input = Convert.FromBase64String(decryptString);
                return Encoding.UTF8.GetString(Transform(input, decryptKey, false));
            }
            catch (Exception)
            {
                return decryptString;
            }
        }

        private static byte[] Transform(byte[] input, string key, bool encrypt)
        {
            // A key shorter than eight characters makes Substring throw. The eight characters must
            // encode to exactly 8 UTF-8 bytes, so they must be single-byte, for DES to accept
            // them.
            byte[] keyBytes = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                ICryptoTransform transform = encrypt ? des.CreateEncryptor(keyBytes, keyBytes) : des.CreateDecryptor(keyBytes, keyBytes);
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    // Disposing the CryptoStream writes the final padded block into ms, so ToArray
                    // must run after this using block ends.
                    cs.Write(input, 0, input.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
