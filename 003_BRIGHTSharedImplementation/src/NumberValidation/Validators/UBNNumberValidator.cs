using System.Text.RegularExpressions;
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Resources.Language;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators
{
    /// <summary>
    /// Validator for Dutch company numbers (UBN - Unieke Bedrijfsnummer).
    /// Implements validation rules including format, length restrictions, and check digit algorithm.
    /// </summary>
    public class UBNNumberValidator : INumberValidator
    {
        /// <summary>
        /// Maximum allowed length for a valid UBN number.
        /// </summary>
        private const int MAXLENGTH = 7;

        /// <summary>
        /// Validates a Dutch UBN number according to format and checksum requirements.
        /// </summary>
        /// <param name="request">The validation request containing the UBN number to validate.</param>
        /// <returns>A validation result indicating whether the UBN number is valid according to Dutch standards.</returns>
        public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
        {
            var result = new ValidationOutputResult();

            var ubnNr = request.Number;
            if (ubnNr == null) return result;

            // Digits only, which also rejects an empty string.
            if (!Regex.Match(ubnNr, @"^\d+$").Success) return result;
            // Checking the length before int.Parse keeps the value within int range.
            if (ubnNr.Length > MAXLENGTH) return result;

            int ubn = int.Parse(ubnNr);
            // Values below 10 are rejected even with a valid check digit, e.g. "0000000".
            if (ubn < 10 || ubn > 9999999) return result;

            result.IsValid = ValidateNumberUBN(ubnNr);

            return result;
        }

        /// <summary>
        /// Validates a UBN number using the standard check digit algorithm.
        /// The algorithm uses a weighted sum with specific weights [1,7,3,1,7,3,1] 
        /// and validates that the result is divisible by 10.
        /// </summary>
        /// <param name="UBN">The UBN number string to validate.</param>
        /// <returns>True if the check digit is valid, false otherwise.</returns>
        public bool ValidateNumberUBN(string UBN)
        {
            int[] weights = { 1, 7, 3, 1, 7, 3, 1 };
            // Left-padding aligns the digits under the weights: "12342" becomes "0012342", summing
            // 3 + 2 + 21 + 12 + 2 = 40, which is valid.
            string ubn = UBN.PadLeft(MAXLENGTH, '0');
            int sum = 0;
            for (int i = 0; i < MAXLENGTH; i++)
            {
                int digit = ubn[i] - '0';
                sum += digit * weights[i];
            }
            if (sum % 10 != 0) { return false; }
            return true;
        }

        /// <summary>
        /// Returns the error message to be displayed when UBN validation fails.
        /// </summary>
        /// <returns>Localized error message for invalid UBN numbers.</returns>
        public string GetErrorMessage()
        {
            return Language.INCORRECT_UBN;
        }
    }
}
