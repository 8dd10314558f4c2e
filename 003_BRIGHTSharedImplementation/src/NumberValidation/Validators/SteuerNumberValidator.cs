using System.Text.RegularExpressions;
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Resources.Language;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators
{
    /// <summary>
    /// Validator for German tax numbers (Steuernummer) used by businesses and taxpayers.
    /// Validates specific format patterns and length requirements for German tax identification.
    /// </summary>
    public class SteuerNumberValidator : INumberValidator
    {
        /// <summary>
        /// Validates a German Steuer number according to specific format rules.
        /// </summary>
        /// <param name="request">The validation request containing the Steuer number to validate.</param>
        /// <returns>A validation result indicating whether the Steuer number is valid according to German tax system rules.</returns>
        public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
        {
            var result = new ValidationOutputResult();

            var steuerNumber = request.Number;
            if (steuerNumber == null) return result;

            // Slashes are required; the pattern allows 9 to 12 digits, e.g. "12/345/67890".
            if (!Regex.Match(steuerNumber, @"^\d{2,3}[/]\d{3,4}[/]\d{4,5}$").Success) return result;

            // Clean the number and validate length
            var cleanedNumber = Regex.Replace(steuerNumber, "[^0-9]", "");
            // Narrows to 10 or 11 digits: "12/345/6789" (9) and "123/4567/89012" (12) fail.
            if (cleanedNumber.Length is not (10 or 11)) return result;
            // For 11-digit numbers, first character must not be '0'
            if (cleanedNumber.Length == 11)
            {
                if (cleanedNumber[0].Equals('0')) return result;
            }

            result.IsValid = true;
            return result;
        }

        /// <summary>
        /// Returns the error message to be displayed when Steuer number validation fails.
        /// </summary>
        /// <returns>Localized error message for invalid Steuer numbers.</returns>
        public string GetErrorMessage()
        {
            return Language.STEUER_INCORRECT;
        }
    }
}
