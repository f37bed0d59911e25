using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FileListenerLib
{
    /// <summary>
    /// Keeps the API key encrypted in saved files: AES with the library's own key, the IV in
    /// front of the cipher text, in Base64.
    /// </summary>
    public class Encrypt
    {
        private static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("FileListenerLib.Encrypt"));

        public static string EncryptString(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string DecryptString(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = data.Take(16).ToArray();
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
