/*
 * Validates a BRS number of at most nine digits that carries a mod-9 check digit. The number is
 * left-padded to nine digits and the first eight are weighted 1 to 8. The last digit must equal 9
 * minus that weighted sum mod 9.
 */
using BRIGHT.Shared.Abstractions.NumberValidation;
using System.Text.RegularExpressions;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators;

public class BRSNumberValidator : INumberValidator
{
    private const int MAXLENGTH = 9;

    public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
    {
        var result = new ValidationOutputResult();

        var brsNummer = request.Number;
        if (brsNummer is null)
        {
            return result;
        }


        if (!Regex.Match(brsNummer, "^\\d+$").Success)
        {
            return result;
        }

        if (brsNummer.Length > MAXLENGTH)
        {
            return result;
        }

        int checkNumber = int.Parse(brsNummer);
        // Nine digits at most always fit in an int. The lower bound needs at least eight
        // significant digits, so "012345678" parses to 12345678 and passes, while a seven-digit
        // value fails.
        if (checkNumber < 10000000 || checkNumber > 999999999)
        {
            return result;
        }

        result.IsValid = ValidateNumberBRS(brsNummer);

        return result;
    }
    private bool ValidateNumberBRS(string BRS)
    {
        // Example: 123456783 gives the weighted sum 1+4+9+16+25+36+49+64 = 204, and 204 % 9 = 6,
        // so the check digit must be 9 − 6 = 3.
        int[] vermenigvuldigers = [1, 2, 3, 4, 5, 6, 7, 8];
        string paddedBRS = BRS.PadLeft(MAXLENGTH, '0');
        int som = 0;

        // calculate sum
        for (int i = 0; i < 8; i++)
        {
            int cijfer = paddedBRS[i] - '0';
            som += cijfer * vermenigvuldigers[i];
        }

        // calculate modulus for BRS
        int kleinsteDeler = som % 9;

        // retrieve last number of BRS
        int controleCijfer = paddedBRS[8] - '0';

        // check if it fits
        if ((9 - kleinsteDeler) != controleCijfer)
        {
            // 9 minus a remainder of 0..8 is always 1..9, so a final digit of 0 never passes.
            return false;
        }
        return true;
    }
    public string GetErrorMessage()
    {
        return BRIGHT.Shared.Resources.Language.Language.INCORRECT_BRS;

    }
}
