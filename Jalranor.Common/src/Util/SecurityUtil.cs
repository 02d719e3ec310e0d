/*
 * Encrypts and decrypts strings with Rijndael under one fixed key and IV held in the class,
 * carrying ciphertext as Base64. EncryptUsername joins a username and password with a newline and
 * encrypts them; DecryptUsername reverses that by decrypting and splitting at the first newline.
 * HashPassword prepends a Base64-decoded salt to the password's UTF-16 bytes and returns the SHA1
 * digest as Base64.
 */
using Jalranor.Common.Logging;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Jalranor.Common.Util
{
    public static class SecurityUtil
    {
        /// <summary>
        /// Both values are Base64 text decoded on every call. Changing either leaves tokens
        /// encrypted earlier undecryptable.
        /// </summary>
        private static string Key = "tVDDmZdfuRsTvRJ8VvMcaAipzSA1lvKlJHMFfJBFNXg=";
        private static string IV = "S1HV6d2mMsnGmQNvuXM7Pw==";

        /// <summary>
        /// Encrypt a string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string EncryptString(string value)
        {
            string result = null;

            //base64 decode the key
            byte[] keyBytes = Convert.FromBase64String(Key);
            byte[] ivBytes = Convert.FromBase64String(IV);


            using (Rijndael algorithm = Rijndael.Create())
            {
                var encryptor = algorithm.CreateEncryptor(keyBytes, ivBytes);
                using (MemoryStream stream = new MemoryStream())
                using (CryptoStream cstream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                using (StreamWriter writer = new StreamWriter(cstream))
                {
                    writer.Write(value);
                    // Closing the writer flushes the CryptoStream, which writes the final padded
                    // block; reading the stream earlier would lose it. MemoryStream.ToArray still
                    // works after the stream is closed.
                    writer.Close();
                    result = Convert.ToBase64String(stream.ToArray());
                }
            }

            return result;
        }

        /// <summary>
        /// Encrypt username/password
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string EncryptUsername(string username, string password)
        {
            // DecryptUsername splits at the first newline, so a newline inside the username moves
            // the rest of it into the password.
            return SecurityUtil.EncryptString(string.Format("{0}\n{1}", username, password));
        }

        /// <summary>
        /// Decrypt username password pair
        /// </summary>
        /// <param name="requestKey"></param>
        /// <returns></returns>
        public static string[] DecryptUsername(string requestKey, bool decrypt)
        {
            string key = string.Empty;
            // With decrypt false, requestKey is taken as plain "username\npassword" text.
            if (decrypt)
            {
                key = SecurityUtil.DecryptString(requestKey);
            }
            else
            {
                key = requestKey;
            }

            // DecryptString returns null on any failure, so a bad token ends here.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            int newlineIndex = key.IndexOf("\n");
            // Requires a newline with at least one character after it. "bob\n" and "bob" both give
            // null, while "\npw" gives an empty username and "pw".
            if (newlineIndex < 0 || newlineIndex + 1 >= key.Length)
            {
                return null;
            }

            // Later newlines stay in the password, e.g. "a\nb\nc" gives "a" and "b\nc".
            return new string[] { key.Substring(0, newlineIndex), key.Substring(newlineIndex + 1) };
        }


        /// <summary>
        /// Decrypt String
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DecryptString(string value)
        {
            try
            {
                string result = null;
                // Null or non-Base64 input throws here and is caught below.
                byte[] encryptedBytes = Convert.FromBase64String(value);

                byte[] keyBytes = Convert.FromBase64String(Key);
                byte[] keyIV = Convert.FromBase64String(IV);

                using (Rijndael algorithm = Rijndael.Create())
                {
                    var decryptor = algorithm.CreateDecryptor(keyBytes, keyIV);
                    using (MemoryStream stream = new MemoryStream(encryptedBytes))
                    using (CryptoStream cstream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                    using (StreamReader reader = new StreamReader(cstream))
                    {
                        result = reader.ReadToEnd();
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // A wrong key or corrupted padding also ends here: the error is logged and null is
                // returned instead of thrown.
                LoggerService.Instance.Error(ex, "Unable to decrypt string");
                return null;
            }
        }


        /// <summary>
        /// Create password hash based on salt from user and password string that they typed in
        /// </summary>
        /// <param name="password"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static string HashPassword(string password, string salt)
        {
            // Convert the plain string pwd into bytes
            var passwordBytes = System.Text.Encoding.Unicode.GetBytes(password);

            //b64 decode the salt that we have stored in the db
            var saltBytes = Convert.FromBase64String(salt);

            // Move the pwd and le salt into one block
            byte[] hashedsalt = new byte[saltBytes.Length + passwordBytes.Length];
            // Salt first, then password, e.g. a 16-byte salt and "ab" (4 UTF-16 bytes) make a
            // 20-byte block.
            Buffer.BlockCopy(saltBytes, 0, hashedsalt, 0, saltBytes.Length);
            Buffer.BlockCopy(passwordBytes, 0, hashedsalt, saltBytes.Length, passwordBytes.Length);

            //hash algorithm to use
            string hashAlgorithm = "SHA1";


            // The same password and salt always give the same Base64 result, so it can be compared
            // with a stored one.
            var hash = HashAlgorithm.Create(hashAlgorithm).ComputeHash(hashedsalt);


            return Convert.ToBase64String(hash);
        }

    }
}
