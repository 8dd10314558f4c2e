/*
 * Validates a 13-digit GLN. The first twelve digits are weighted alternately 1 and 3, and the
 * thirteenth must raise their sum to the next multiple of ten.
 */
using BRIGHT.Shared.Abstractions.NumberValidation;
using System.Text.RegularExpressions;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators;

public class GLNNumberValidator : INumberValidator
{
    /// <summary>
    /// Both the count of weighted digits and the index of the check digit.
    /// </summary>
    private const int MAXLENGTH = 12;

    public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
    {
        var result = new ValidationOutputResult();

        var glnNummer = request.Number;
        if (glnNummer is null)
        {
            return result;
        }

        if (!Regex.Match(glnNummer, "^\\d+$").Success)
        {
            return result;
        }

        glnNummer = Regex.Replace(glnNummer, "[^0-9]", "");

        if (glnNummer.Length != 13) 
        {        
            return result;
        }
        result.IsValid = ValidateNumberGLN(glnNummer);

        return result;
    }
    private bool ValidateNumberGLN(string number)
    {
        int[] weightFactor = [1, 3];
        int sum = 0;

        for (var i = 0; i < MAXLENGTH; i++)
        {
            var digit = number[i] - '0';
            sum += (digit * weightFactor[i % 2]);
        }
        // Example: 123456789012 gives 1+6+3+12+5+18+7+24+9+0+1+6 = 92, which rounds up to 100, so
        // the check digit is 8. A sum already a multiple of ten needs 0.
        var roundedUp = ((sum + 9) / 10) * 10;
        var checkDigit = number[MAXLENGTH] - '0';
        return roundedUp - sum == checkDigit;
    }

    public string GetErrorMessage()
    {
        return BRIGHT.Shared.Resources.Language.Language.INCORRECT_GLN;
    }
}
