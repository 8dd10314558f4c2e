/*
 * Accepts a company number that, after upper-casing, is a two-letter code passing Iso2Checker
 * followed by one or more digits.
 */
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Implementation.Helpers;
using BRIGHT.Shared.Resources.Language;
using System.Text.RegularExpressions;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators;

public class CompanyNumberValidator : INumberValidator
{
    public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
    {
        var result = new ValidationOutputResult();

        var companyNummer = request.Number;

        if (companyNummer is null)
        {
            return result;
        }


        companyNummer = companyNummer.ToUpper();

        // Guards the Substring below, which would throw on input shorter than two characters.
        if (companyNummer.Length < 2)
        {
            return result;
        }

        if (!Iso2Checker.IsExistingIso2Code(companyNummer.Substring(0, 2)))
        {
            return result;
        }

        // Nothing is stripped first, so spaces, dashes or a prefix with no digits all fail this
        // match.
        var pattern = "^[A-Z]{2}\\d+$";
        if (!Regex.Match(companyNummer, pattern).Success)
        {
            return result;
        }

        result.IsValid = true;

        return result;
    }
    public string GetErrorMessage()
    {
        return Language.INCORRECT_FARM_NUMR;
    }
}
