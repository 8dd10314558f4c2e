/*
 * Holds the outcome of one number check. The parameterless constructor starts invalid with a
 * generic Dutch error message, so a validator that returns early without setting IsValid reports
 * failure with that text.
 */
namespace BRIGHT.Shared.Implementation.NumberValidation;

using BRIGHT.Shared.Abstractions.NumberValidation;


public class ValidationOutputResult : IValidationOutputResult
{   
    public bool IsValid  { get; set; }
    public int? CheckSum { get; set; }
    public string? Role { get; set; }

    public string? ErrorMessage { get; set; }

    public ValidationOutputResult()
    {
        IsValid = false;
        ErrorMessage = "Er is iets mis gegaan";
    }

    public ValidationOutputResult(bool isValid, int? checkSum, string? role, string? errorMessage)
    {
        IsValid = isValid;
        CheckSum = checkSum;
        Role = role;
        ErrorMessage = errorMessage;
    }
}
