/*
 * Checks a BIC code. After upper-casing and removing every non-alphanumeric character, the code
 * must be 8 or 11 characters long, characters 5–6 must pass Iso2Checker, and the first four must
 * be letters.
 */
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Implementation.Helpers;
using BRIGHT.Shared.Resources.Language;
using System.Text.RegularExpressions;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators;

public class BICNumberValidator : INumberValidator
{
    public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
    {
        var result = new ValidationOutputResult();

        var number = request.Number;

        if (number is null) 
        {
            return result;
        }
        number = number.ToUpper();

        // Stripping happens before the length check, so "abcd nl 2a" becomes ABCDNL2A and is
        // treated as 8 characters; the characters after position 6 are checked only for being
        // letters or digits.
        number = Regex.Replace(number, "[^0-9A-Z]", "");

        if (number.Length != 8 && number.Length != 11)
        {
            return result;
        }

        if(!Iso2Checker.IsExistingIso2Code(number.Substring(4, 2)))
        {
            return result;
        }
        var prefix = number.Substring(0, 4);
        result.IsValid = Regex.IsMatch(prefix, "^[A-Z]{4}$");

        return result;
    }
    public string GetErrorMessage()
    {
        return Language.INCORRECT_BIC;
    }
}
