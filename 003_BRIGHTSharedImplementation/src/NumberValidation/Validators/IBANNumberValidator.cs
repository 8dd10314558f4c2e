using System;
using System.Text.RegularExpressions;
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Implementation.Helpers;
using BRIGHT.Shared.Resources.Language;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators
{
    /// <summary>
    /// Validator for IBAN numbers implementing standard ISO 13616 validation algorithm.
    /// Checks for valid country codes and performs checksum validation.
    /// </summary>
    public class IBANNumberValidator : INumberValidator
    {
        /// <summary>
        /// Validates an IBAN number according to the standard ISO 13616 algorithm.
        /// </summary>
        /// <param name="request">The validation request containing the IBAN number and country information.</param>
        /// <returns>A validation result indicating whether the IBAN number is valid.</returns>
        public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
        {
            var result = new ValidationOutputResult();

            var ibanNumber = request.Number;
            if (ibanNumber == null) return result;

            // Upper-case before stripping so lowercase letters survive the filter below.
            ibanNumber = ibanNumber.ToUpper();

            // Remove all characters other than digits and letters
            ibanNumber = Regex.Replace(ibanNumber, "[^0-9A-Z]", "");
            
            // Check for minimum length
            if (ibanNumber.Length < 15) return result;

            // Check if the first two characters form a valid country code
            var countryCode = ibanNumber.Substring(0, 2);
            // The country must be in Iso2Checker's list; other countries fail even with a correct
            // checksum.
            if (!Iso2Checker.IsExistingIso2Code(countryCode)) return result;

            // Check country-specific rules
            switch (countryCode)
            {
                // For these countries the fifth character, the first after country code and check
                // digits, must be a letter. A length of at least 15 guarantees that index 4
                // exists.
                case "NL":
                case "GB":
                case "IE":
                case "IT":
                case "LV":
                case "MT":
                case "RO":
                    if (char.IsDigit(ibanNumber[4])) return result;
                    break;
            }

            // Create modified IBAN for checksum calculation
            var countryCodeLetters = ibanNumber.Substring(0, 4);
            // ISO 13616 rearrangement: "NL91ABCD0123456789" becomes "ABCD0123456789NL91".
            var modifiedIban = ibanNumber.Substring(4) + countryCodeLetters;
            var numericIban = "";

            // Convert letters to numbers (A=10, B=11, ..., Z=35)
            for (var i = 0; i < modifiedIban.Length; i++)
            {
                var value = 0;

                if (char.IsLetter(modifiedIban[i]))
                    value = modifiedIban[i] - 'A' + 10;
                else
                    value = modifiedIban[i] - '0';

                // Letters expand to two digits, so the number can exceed any integer type; hence
                // the digit-by-digit reduction below.
                numericIban += value.ToString();
            }

            // Calculate modulo 97 checksum
            var modClass = 1;
            var checksum = 0;
            // From the last digit, modClass is 10^k mod 97, so checksum is congruent to the whole
            // number mod 97. Each term is below 97 * 9, so the sum stays within int.
            for (var i = numericIban.Length - 1; i >= 0; i--)
            {
                var current = numericIban[i] - '0';
                checksum += modClass * current;
                modClass = modClass * 10 % 97;
            }

            var remainder = checksum % 97;
            result.IsValid = remainder == 1; // IBAN is valid when the remainder equals 1

            return result;
        }

        /// <summary>
        /// Returns the error message to be displayed when IBAN validation fails.
        /// </summary>
        /// <returns>Localized error message for invalid IBAN numbers.</returns>
        public string GetErrorMessage()
        {
            return Language.INCORRECT_IBAN;
        }
    }
}
