using System;
using System.Security.Cryptography;
using System.Text;

namespace OutlookAddIn1.Utilities
{
    /// <summary>
    /// Random ids made of letters and digits only, so they can go into a URL as they are.
    /// </summary>
    public static class RandomGenerator
    {
        private const string CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        /// <summary>
        /// The restore code reads exactly this many characters after "download?id=".
        /// </summary>
        private const int TRANSFER_ID_LENGTH = 25;
        private const int INVITE_ID_LENGTH = 20;
        private const int RANDOM_ID_LENGTH = 8;

        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        public static string GenerateTransferId()
        {
            return Generate(TRANSFER_ID_LENGTH);
        }

        /// <summary>
        /// Used when the server cannot give an invite id; MailActionQualifier only accepts ids
        /// longer than 10 characters.
        /// </summary>
        public static string GenerateInviteId()
        {
            return Generate(INVITE_ID_LENGTH);
        }

        /// <summary>
        /// A short id that tells instances apart in the log.
        /// </summary>
        public static string GenerateRandomID()
        {
            return Generate(RANDOM_ID_LENGTH);
        }

        /// <summary>
        /// A new registry value name for a DLP rule.
        /// </summary>
        public static string GenerateRegexName()
        {
            return "regex_" + Guid.NewGuid().ToString("N");
        }

        private static string Generate(int length)
        {
            StringBuilder id = new StringBuilder(length);
            byte[] buffer = new byte[1];
            while (id.Length < length)
            {
                lock (random)
                {
                    random.GetBytes(buffer);
                }
                // Bytes from 248 up are skipped so that every character is equally likely.
                if (buffer[0] < 248)
                {
                    id.Append(CHARACTERS[buffer[0] % CHARACTERS.Length]);
                }
            }
            return id.ToString();
        }
    }
}
