using System;
using System.Text.RegularExpressions;
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Resources.Language;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators
{
    /// <summary>
    /// Validator for herd numbers with specific patterns.
    /// Each accepted pattern is mapped to a role (AB, OD, PP, MP, LM, SH or HK).
    /// </summary>
    public class HerdNoNumberValidator : INumberValidator
    {
        /// <summary>
        /// Validates a herd number according to specific pattern rules.
        /// </summary>
        /// <param name="request">The validation request containing the herd number to validate.</param>
        /// <returns>A validation result indicating whether the herd number is valid and its determined role.</returns>
        public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
        {
            var result = new ValidationOutputResult();

            var herdNumber = request.Number;
            if (herdNumber == null) return result;

            // Upper-casing makes the patterns case-insensitive: "e123" is accepted as "E123".
            herdNumber = herdNumber.ToUpper();

            // Only lengths 4, 5 and 8 can pass; any other length returns the result unchanged.
            switch (herdNumber.Length)
            {
                case 4:
                    // Length 4 guarantees both substrings exist before the pattern check.
                    var firstLetter = herdNumber.Substring(0, 1);
                    var firstTwoLetters = herdNumber.Substring(0, 2);
                    // "E123" gets PP from its first letter; "CN12" gets "" from the lookup and is
                    // then overridden to AB.
                    if (!Regex.Match(herdNumber, @"^[EFMS]\d{3}$|^CN\d{2}$").Success) return result;
                    result.IsValid = true;
                    result.Role = GetRoleByFirstLetter(firstLetter);
                    if (firstTwoLetters == "CN") result.Role = "AB";
                    break;
                case 5:
                    // Exactly "D" plus four digits, e.g. "D1234", with role OD.
                    if (!Regex.Match(herdNumber, @"^[D](\d{4})$").Success) return result;
                    result.IsValid = true;
                    result.Role = "OD";
                    break;
                case 8:
                    // The second alternative has no end anchor, but length 8 already fixes it to a
                    // letter, six digits and a letter, e.g. "A123456B".
                    if (!Regex.Match(herdNumber, @"^[A-Z]\d{7}$|^[A-Z]\d{6}[A-Z]").Success) return result;
                    result.IsValid = true;
                    result.Role = "HK";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the appropriate role based on the first letter of the herd number.
        /// </summary>
        /// <param name="firstLetter">The first letter (E, F, M, or S).</param>
        /// <returns>The determined role (PP, MP, LM, SH).</returns>
        internal static string GetRoleByFirstLetter(string firstLetter)
        {
            // Letters other than E, F, M and S give an empty role.
            return firstLetter switch
            {
                "E" => "PP",
                "F" => "MP",
                "M" => "LM",
                "S" => "SH",
                _ => ""
            };
        }

        /// <summary>
        /// Returns the error message to be displayed when validation fails.
        /// </summary>
        /// <returns>Localized error message for invalid herd numbers.</returns>
        public string GetErrorMessage()
        {
            return Language.HERDNO_INCORRECT;
        }
    }
}
