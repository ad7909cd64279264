/*
 * Builds hash strings: GenerateHash keeps the first letters and digits of the Base64 MD5 digest of
 * UTF-8 text, lowercased, and GetSHA256Hash returns the whole Base64 SHA-256 digest.
 */
using System.Security.Cryptography;
using System.Text;

namespace GalriVio.BaseClassLibrary.Core.Helper
{
    public class HashGenerator
    {
        public static string GenerateHash(string input, int HashLenght = 8)
        {
            using (var md5 = MD5.Create())
            {
                var inputBytes = Encoding.UTF8.GetBytes(input);
                var hashBytes = md5.ComputeHash(inputBytes);

                // Convert to Base64 string
                var base64String = System.Convert.ToBase64String(hashBytes);

                // Trim non-alphanumeric characters and take the first N characters
                var cleaned = new StringBuilder();
                // The 16-byte MD5 digest encodes to 24 Base64 characters ending in '=='. The '+',
                // '/' and '=' characters are skipped, and if there are fewer letters and digits
                // than HashLenght, the outer loop rescans and repeats characters from the start.
                while (cleaned.Length < HashLenght && base64String.Length > 0)
                {
                    var base64Chunk = base64String;
                    foreach (var c in base64Chunk)
                    {
                        if (char.IsLetterOrDigit(c))
                        {
                            cleaned.Append(c);
                        }
                        if (cleaned.Length >= HashLenght)
                        {
                            break;
                        }
                    }
                }
                base64String = cleaned.ToString().ToLower();

                return base64String;
            }
        }

        public static string GetSHA256Hash(byte[] byteArray)
        {
            using (var sha256 = SHA256.Create())
            {
                // A 32-byte SHA-256 digest encodes to 44 Base64 characters.
                return System.Convert.ToBase64String(sha256.ComputeHash(byteArray));
            }
        }
    }
}
