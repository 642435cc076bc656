/*
 * Hashes a string's UTF-8 bytes with MD5 and renders the digest as uppercase hexadecimal.
 */
using System.Security.Cryptography;
using System.Text;

namespace IxleLia.Data
{
    public static class Md5Utilities
    {
        public static string GetMd5HashAsHex(string value)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(value);
                return BytesToHexString(md5.ComputeHash(bytes));
            }
        }

        public static string BytesToHexString(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var hashByte in bytes)
            {
                // X2 gives two uppercase digits per byte, so 0x0A becomes 0A and a 16-byte digest
                // yields 32 characters.
                sb.AppendFormat(hashByte.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
