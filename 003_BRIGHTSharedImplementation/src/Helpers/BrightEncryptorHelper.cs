using System;
using System.Text;

namespace BRIGHT.Shared.Implementation.Helpers
{
    /// <summary>
    /// Reversible XOR encoding; stored values only decode while the key and this scheme stay the
    /// same on both sides.
    /// </summary>
    public static class BrightEncryptorHelper
    {
        #region Bright
        //Decrypt a string into another string  
        //Gebruikt voor wachtwoord beheer van BRIGHT

        //Het onderstaande keycode moet precies gelijk zijn aan de legacy app 
        private const string _brightKey = "REPLACE_WITH_LEGACY_ENCRYPTION_KEY";

        /// <summary>
        /// Encrypts a string using the Bright key. Uses a common key for all encryptions.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string EncryptBright(string input)
        {
            try
            {
                var encrypted = new StringBuilder();

                for (int i = 0; i < input.Length; i++)
                {
                    char inputChar = input[i];
                    // The key repeats cyclically, so character i is combined with key character i
                    // modulo the key length.
                    char keyChar = _brightKey[i % _brightKey.Length];
                    int xorResult = inputChar ^ keyChar;

                    // Each character becomes two uppercase hex digits while the XOR result is at
                    // most 0xFF, e.g. 0x41 ^ 0x52 = 0x13 gives "13".
                    encrypted.Append(xorResult.ToString("X2"));
                }
                
                return encrypted.ToString();
            }
            catch (Exception ex)
            {
                // Any exception, including a null input, yields an empty string and is only
                // written to the console.
                Console.WriteLine("Encryptie fout: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Decrpt based on old-style BrightEncryptor
        /// </summary>
        /// <param name="input">string to decrypt</param>
        /// <returns></returns>
        public static string DecryptBright(string input)
        {
            try
            {
                var decrypted = new StringBuilder();
                int keyIndex = 0;

                // Input is read in two-hex-digit pairs; an odd length or a non-hex pair throws and
                // ends in an empty result.
                for (int i = 0; i < input.Length; i += 2)
                {
                    int encodedValue = Convert.ToInt32(input.Substring(i, 2), 16);
                    // keyIndex counts pairs, matching the character index used in EncryptBright.
                    char keyChar = _brightKey[keyIndex % _brightKey.Length];
                    char originalChar = (char)(encodedValue ^ keyChar);

                    decrypted.Append(originalChar);
                    keyIndex++;
                }

                return decrypted.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Decryptie fout: " + ex.Message);
                return string.Empty;
            }
        }
        #endregion
    }
}
