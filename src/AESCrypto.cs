/*
 * Encrypts and decrypts strings with AES under a key derived from a built-in constant, producing
 * and reading Base64 text. DeviceGuard calls Decrypt when it reads the license file. Both
 * directions derive the same 16-byte key and use ECB, PKCS7 padding and UTF-8, so text passed
 * through Encrypt comes back unchanged from Decrypt.
 */
using System.Security.Cryptography;
using System.Text;

namespace HS125
{
    internal static class AESCrypto
    {
        // Heslo – můžeš nechat takové, nebo si ho později vyměníš.
        private const string AES_PASSWORD = "MojePevneHeslo?123!";

        public static string Encrypt(string plainText)
        {
            // A null input is encrypted as the empty string, which with PKCS7 still yields one
            // full 16-byte padding block (24 Base64 characters).
            if (plainText == null) plainText = "";

            var key = DeriveKey16(AES_PASSWORD);

            var data = Encoding.UTF8.GetBytes(plainText);

            using var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;           // THE FIXED AES MODE
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;

            using var enc = aes.CreateEncryptor();
            var cipher = enc.TransformFinalBlock(data, 0, data.Length);
            return Convert.ToBase64String(cipher);
        }

        public static string Decrypt(string base64CipherText)
        {
            if (base64CipherText == null)
                throw new ArgumentNullException(nameof(base64CipherText));

            var key = DeriveKey16(AES_PASSWORD);

            // Surrounding whitespace, such as a trailing newline in the file, is trimmed before
            // Base64 decoding. Invalid Base64 or bad padding throws here or in
            // TransformFinalBlock, and DeviceGuard catches that to read the text as plain JSON.
            byte[] cipher = Convert.FromBase64String(base64CipherText.Trim());

            using var aes = Aes.Create();
            if (aes == null)
                throw new InvalidOperationException("AES není dostupné.");

            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;

            using var dec = aes.CreateDecryptor();
            byte[] plain = dec.TransformFinalBlock(cipher, 0, cipher.Length);

            return Encoding.UTF8.GetString(plain);
        }


        // SHA256(password) -> první 16 bajtů
        private static byte[] DeriveKey16(string password)
        {
            var raw = Encoding.UTF8.GetBytes(password ?? "");
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(raw);
            // Only the first 16 of the 32 SHA-256 bytes are kept, so the key is 128 bits.
            var key16 = new byte[16];
            Buffer.BlockCopy(hash, 0, key16, 0, 16);
            return key16;
        }
    }
}
