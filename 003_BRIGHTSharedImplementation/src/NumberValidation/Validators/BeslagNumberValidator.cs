/*
 * Validates a beslag number by its length after upper-casing. Nine characters need S plus eight
 * digits. Ten need BE or LU plus eight digits. Eleven need BE or LU plus nine digits, and are
 * refused outright when IsLiveStockFarmer is true. Any other length is invalid.
 */
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Resources.Language;
using System.Text.RegularExpressions;

namespace BRIGHT.Shared.Implementation.NumberValidation.Validators;

public class BeslagNumberValidator : INumberValidator
{
    public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
    {
        var result = new ValidationOutputResult();

        var beslagnummer = request.Number;
        if (beslagnummer is null)
        {
            return result;
        }

        beslagnummer = beslagnummer.ToUpper();
        bool? isLiveStockFarmer = request.IsLiveStockFarmer;

        string? pattern = "";

        switch (beslagnummer.Length)
        {
            case 9:
                pattern = "^S\\d{8}$";
                break;
            case 10:
                pattern = "^(BE|LU)\\d{8}$";

                break;
            case 11:
                // A null or false flag both allow the eleven-character form; only an explicit true
                // refuses it.
                if (isLiveStockFarmer != true)
                {
                    pattern = "^(BE|LU)\\d{9}$";
                }
                else
                {
                    return result;
                }
                break;

            default:
                return result;
        }

        // Every branch that reaches this point has set a pattern, because the other cases return
        // earlier.
        if(!string.IsNullOrEmpty(pattern))
        {
            result.IsValid =  Regex.Match(beslagnummer, pattern).Success;
        }
        
        return result;
    }
    public string GetErrorMessage()
    {
        return Language.SLAG_NUMR_INCORRECT;
    }
}
