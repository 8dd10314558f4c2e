/*
 * Validates VAT numbers by their two-letter prefix. Input with any whitespace is rejected;
 * otherwise it is upper-cased and stripped of other non-alphanumerics. NL gets a format check, and
 * BE and DE get format plus checksum checks. EL and XI are refused. Any other prefix that
 * Iso2Checker accepts counts as valid with no further check.
 */
using BRIGHT.Shared.Abstractions.NumberValidation;
using System.Text.RegularExpressions;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators;

public class BTWNumberValidator : INumberValidator
{

    /// <summary>
    /// Used for two things: the eight-digit BE base number before its two check digits, and the
    /// eight DE digits folded in before the check digit.
    /// </summary>
    private const int MAXDENUMBERSLENGTH = 8;

    public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
    {
        var result = new ValidationOutputResult();

        var btwNummer = request.Number;
        if (btwNummer is null)
        {
            return result;
        }

        // Whitespace fails here before stripping runs, so "NL 123…" is rejected, while dots or
        // dashes are silently removed below.
        if (btwNummer.Any(char.IsWhiteSpace))
        {
            return result;
        }

        btwNummer = btwNummer.ToUpper();
        btwNummer = Regex.Replace(btwNummer, "[^0-9A-Z]", "");

        if (btwNummer.Length < 2)
        {
            return result;
        }
        
        var prefix = btwNummer.Substring(0, 2);

        switch (prefix)
        {
            case "NL":
                result.IsValid = ControleBTWNrNL(btwNummer);
                break;
            case "BE":
                result.IsValid = ControleBTWNrBE(btwNummer);
                break;
            case "DE":
                result.IsValid = ControleBTWNrDE(btwNummer);
                break;
            default:
                // Refused even if Iso2Checker would accept them, so these prefixes can never
                // validate.
                if (prefix == "EL" || prefix == "XI")
                {
                    return result;
                }
                else
                {
                    if (!Helpers.Iso2Checker.IsExistingIso2Code(prefix))
                    {
                        return result;
                    }

                    result.IsValid = true;
                }
                break;
        }

        return result;
    }
    private bool ControleBTWNrNL(string number)
    {
        if (number.Length != 14)
        {
            return false;
        }

        // NL form: two letters, nine digits, "B", and a suffix from 01 to 99, for 14 characters in
        // all.
        var match = Regex.Match(number, "^[A-Z]{2}\\d{9}B(0[1-9]|[1-9]\\d)$");
        if (!match.Success)
        {
            return false;
        }

        int BTWNr = int.Parse(number.Substring(2, 9));

        // The lower bound rejects small base numbers such as NL000000000B01.
        if (BTWNr < 1000001 || BTWNr > 999999999)
        {
            return false;
        }
        return true;
    }
    private bool ControleBTWNrBE(string number)
    {
        if (number.Length != 12)
        {
            return false;
        }

        // BE form: ten digits after the prefix, the first being 0–2, and not all zeros.
        var match = Regex.Match(number, "^[A-Z]{2}(?!0000000000)[0-2]\\d{9}$");
        if (!match.Success)
        {
            return false;
        }

        var primaryNumber = number.Substring(2, MAXDENUMBERSLENGTH);
        var secondaryNumber = number.Substring(10, 2);

        var primaryNumberInt = int.Parse(primaryNumber);
        var secondaryNumberInt = int.Parse(secondaryNumber);

        // The last two digits must equal 97 minus the first eight mod 97. Example: BE1234567894
        // has 12345678 % 97 = 3, so the check is 94, which matches.
        var check = 97 - (primaryNumberInt % 97);

        if (check != secondaryNumberInt)
        {
            return false;
        }

        return true;

    }
    private bool ControleBTWNrDE(string number)
    {
        if (number.Length != 11)
        {
            return false;
        }

        var numbers = number.Substring(2, 9);

        // DE form: nine digits after the prefix, the first being 0–2, and not all zeros.
        var match = Regex.Match(numbers, "^(?!000000000)[0-2]\\d{8}$");

        if (!match.Success)
        {
            return false;
        }



        // Check
        return CheckBTWNrDE(numbers);
    }

    private bool CheckBTWNrDE(string numbers)
    {
        // Each of the first eight digits is added to the running product mod 10 (0 becomes 10),
        // and the product becomes twice that mod 11. Example for 12345678: the product runs 2, 8,
        // 2, 1, 1, 3, 9 (digit 7 gives 0, so 10), then 3. So the check is 11 − 3 = 8, and
        // DE123456788 is valid.
        int product = 10;
        int sum = 0;
        for (var i = 0; i < MAXDENUMBERSLENGTH; i++)
        {
            sum = ((numbers[i] - '0') + product) % 10;
            if (sum == 0)
            {
                sum = 10;
            }

            product = (2 * sum) % 11;
        }

        product = 11 - product;
        // A computed 10 maps to check digit 0 because the check position holds a single digit.
        if (product == 10 || product == 11)
        {
            product = 0;
        }

        return numbers[8] - '0' == product;
    }
    public string GetErrorMessage()
    {
        return BRIGHT.Shared.Resources.Language.Language.INCORRECT_VATNO;
    }
}
