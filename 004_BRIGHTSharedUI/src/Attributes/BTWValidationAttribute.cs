/*
 * Checks a value as a BTW number by turning it into a string, building a typed request and handing
 * it to the shared service, whose error message becomes the validation error.
 */
using BRIGHT.Shared.Implementation.NumberValidation;
using System.ComponentModel.DataAnnotations;

namespace BRIGHT.Shared.UI.Attributes;

/// <summary>
/// Validates the value as a BTW (VAT) number through the shared service.
/// </summary>
public class BTWValidationAttribute : ValidationAttribute
{
    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        if (value == null)
            return ValidationResult.Success;

        // If ToString yields null, the value is treated as valid instead of being sent to the
        // service.
        var number = value.ToString();
        if (number == null)
            return ValidationResult.Success;

        var request = new ValidationInputRequest
        {
            Type = ValidationType.BTW,
            Number = number
        };

        var service = new ValidationService();
        var result = service.ValidateNumber(request);

        if (result.IsValid)
            return ValidationResult.Success;

        return new ValidationResult(result.ErrorMessage);
    }
}
