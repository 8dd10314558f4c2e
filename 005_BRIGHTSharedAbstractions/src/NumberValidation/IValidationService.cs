/*
 * Same ValidateNumber signature as INumberValidator, without the error message accessor.
 */
namespace BRIGHT.Shared.Abstractions.NumberValidation;

public interface IValidationService
{
    IValidationOutputResult ValidateNumber(IValidationInputRequest request);
}
