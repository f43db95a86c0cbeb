// Stand-in for the maker's Nonlinear.Encryption library, which is not here: only the members that
// the compound-file library (006) and the plug-in (008) call.
using System.Security.Cryptography;
using System.Text;

namespace Nonlinear.Encryption
{
    public static class Md5Hasher
    {
        public static byte[] HashBytes(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }
    }

    public static class StringExtensions
    {
        public static string ToMd5Hash(this string text)
        {
            var builder = new StringBuilder();
            foreach (byte b in Md5Hasher.HashBytes(Encoding.UTF8.GetBytes(text)))
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
