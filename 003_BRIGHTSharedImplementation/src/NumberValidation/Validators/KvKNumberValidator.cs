using System.Text.RegularExpressions;
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Resources.Language;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators
{
    /// <summary>
    /// Validator for KvK (Chamber of Commerce) numbers supporting both Dutch and Belgian formats.
    /// Implements specific validation algorithms for company registration numbers.
    /// </summary>
    public class KvKNumberValidator : INumberValidator
    {
        /// <summary>
        /// Validates a KvK number according to the specific country format rules.
        /// </summary>
        /// <param name="request">The validation request containing the KvK number and country information.</param>
        /// <returns>A validation result indicating whether the KvK number is valid for the specified country.</returns>
        public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
        {
            var result = new ValidationOutputResult();

            var text = request.Number;
            if (text == null) return result;

            var iso2 = request.Iso2;
            // Without a country nothing is checked and the result is returned unchanged.
            if (iso2 == null) return result;

            // Only "NL" and "BE" (case-sensitive) are checked; any other country returns the
            // result unchanged.
            switch (iso2)
            {
                case "NL":
                    // Dutch numbers are exactly eight digits with no checksum, e.g. "12345678".
                    result.IsValid = Regex.Match(text, @"^\d{8}$").Success;
                    break;
                case "BE":
                    // Input is expected without its own prefix; "BE" is added so the pattern sees
                    // two letters and ten digits.
                    var kvkBelgium = "BE" + text;
                    result.IsValid = ControleKvKnrBelgium(kvkBelgium);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Validates Belgian KvK numbers using the Belgian-specific algorithm.
        /// The validation uses a modulo 97 calculation with specific rules for Belgian company numbers.
        /// </summary>
        /// <param name="number">The KvK number to validate (including BE prefix).</param>
        /// <returns>True if the number is valid according to Belgian rules, false otherwise.</returns>
        private bool ControleKvKnrBelgium(string number)
        {
            number = number.ToUpper();
            // Dots and spaces are removed, so "0123.456.749" is accepted.
            number = Regex.Replace(number, "[^0-9A-Z]", "");
            // Ten digits starting with 0, 1 or 2 and not all zero.
            if (!Regex.Match(number, @"^[A-Z]{2}(?!0000000000)[0-2]\d{9}$").Success) return false;
            var base10 = number.Substring(2, 8);
            var ctrlFactor = number.Substring(10, 2);
            var base10Int = int.Parse(base10);
            var ctrlInt = int.Parse(ctrlFactor);
            // The first eight digits mod 97, subtracted from 97, must equal the last two: 01234567
            // mod 97 = 48, and 97 − 48 = 49, so "0123456749" passes.
            return 97 - (base10Int % 97) == ctrlInt;
        }

        /// <summary>
        /// Returns the error message to be displayed when validation fails.
        /// </summary>
        /// <returns>Localized error message for invalid KvK numbers.</returns>
        public string GetErrorMessage()
        {
            return Language.INCORRECT_KVK;
        }
    }
}
