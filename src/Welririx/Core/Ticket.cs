/*
 * Decrypts a Base64 ticket into a provider name, a user and a password, with a key derived from
 * the configured ticket key and the salt stored in the data.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Welririx.Core
{
    /// <summary>
    /// A viewer request's ticket: "provider|user|password", encrypted as
    /// `openssl enc -aes-256-cbc -pbkdf2 -a -A -pass pass:TICKETKEY` does (PBKDF2-SHA256, 10000 iterations) with the System ticketKey setting.
    /// </summary>
    public class Ticket
    {
        public string ProviderName { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }

        public Result FromEncryptedString(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            byte[] salt = new byte[8];
            // Bytes 0-7 hold the header openssl writes before the salt, and the ciphertext starts
            // at byte 16.
            Array.Copy(data, 8, salt, 0, 8);
            using (var kdf = new Rfc2898DeriveBytes(ServerApplication.SysConfig.TicketKey, salt, 10000, HashAlgorithmName.SHA256))
            using (var aes = Aes.Create())
            {
                aes.Key = kdf.GetBytes(32);
                // Key and IV are the first 48 bytes of one derivation: 32 bytes for the key, then
                // 16 for the IV.
                aes.IV = kdf.GetBytes(16);
                // The text splits into at most three parts, so a password may hold '|': "p|u|a|b"
                // gives the password "a|b". Bad Base64 or bad padding throws instead of returning
                // a failed Result.
                string[] parts = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16)).Split(new[] { '|' }, 3);
                if (parts.Length < 3)
                    return new Result(0, ResultSeverity.Error, "The ticket does not hold provider|user|password");
                ProviderName = parts[0];
                User = parts[1];
                Password = parts[2];
            }
            return Result.Success;
        }
    }
}
