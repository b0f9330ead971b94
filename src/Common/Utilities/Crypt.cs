using System.Text;

namespace zenroTia.Common.Utilities
{
    /// <summary>Reversible, URL-safe scrambling of the values sent to the manager.</summary>
    public static class Crypt
    {
        private static readonly byte[] key = Encoding.ASCII.GetBytes("zenroTia");

        /// <summary>XORs the UTF-8 bytes of the text with the key and writes them as hex digits.</summary>
        public static string OldEncrypt(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                result.Append((bytes[i] ^ key[i % key.Length]).ToString("x2"));
            }
            return result.ToString();
        }
    }
}
