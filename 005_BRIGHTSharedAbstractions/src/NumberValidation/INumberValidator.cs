/*
 * Validates a request into a result object, and separately exposes an error message string.
 */
namespace BRIGHT.Shared.Abstractions.NumberValidation;

public interface INumberValidator
{
    IValidationOutputResult ValidateNumber(IValidationInputRequest request);
    string GetErrorMessage();
}
