using System.Text.RegularExpressions;
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Resources.Language;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators
{
    /// <summary>
    /// Validator for HIT numbers used for livestock identification.
    /// Validates numeric format and the specific pattern starting with country code 276.
    /// </summary>
    public class HitNumberValidator : INumberValidator
    {
        /// <summary>
        /// Validates a HIT number against specific numeric and pattern requirements.
        /// </summary>
        /// <param name="request">The validation request containing the HIT number to validate.</param>
        /// <returns>A validation result indicating whether the HIT number is valid according to the specified rules.</returns>
        public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
        {
            var result = new ValidationOutputResult();

            var text = request.Number;
            if (text == null) return result;

            // Rejects empty input and any non-digit, including spaces and separators.
            if (!Regex.Match(text, @"^\d+$").Success) return result;

            text = Regex.Replace(text, "[^0-9]", "");
            // 276, region 01–16 or 20–22, one digit, 01–99, 001–999, 0001–9999: fifteen digits,
            // e.g. "276091234567890".
            var pattern =
                "^276(0[1-9]|1[0-6]|20|21|22)[0-9](0[1-9]|[1-9][0-9])(00[1-9]|0[1-9][0-9]|[1-9][0-9]{2})(000[1-9]|00[1-9][0-9]|0[1-9][0-9]{2}|[1-9][0-9]{3})$";
            var match = Regex.Match(text, pattern);
            result.IsValid = match.Success;

            return result;
        }

        /// <summary>
        /// Returns the error message for invalid HIT numbers.
        /// </summary>
        /// <returns>A localized error message indicating the HIT number format is incorrect.</returns>
        public string GetErrorMessage()
        {
            return Language.INCORRECT_HITNR;
        }
    }
}
