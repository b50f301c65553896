using System.Linq;
using System.Text;

namespace Crypto
{
    public static class SHA1
    {
        /// <summary>The SHA-1 of the text's UTF-8 bytes, as lower-case hex.</summary>
        public static string GetHashString(string text)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
