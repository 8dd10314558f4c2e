/*
 * Reads a country code from another property of the validated object and sends it, with the
 * number, to the shared service as a KvK request.
 */
using BRIGHT.Shared.Implementation.NumberValidation;
using System.ComponentModel.DataAnnotations;

namespace BRIGHT.Shared.UI.Attributes;

/// <summary>
/// Validates the value as a KvK number, with the country read from another property
/// of the same object.
/// </summary>
public class KvKValidationAttribute : ValidationAttribute
{
    /// <summary>
    /// Name of the sibling property read by reflection, not the country code itself.
    /// </summary>
    public string Iso2 { get; }

    public KvKValidationAttribute(string iso2)
    {
        Iso2 = iso2;
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        var instance = validationContext.ObjectInstance;

        // If there is no object instance or no public property with this name, the chain yields
        // null and the request carries a null Iso2.
        var iso2Value = instance?.GetType()?.GetProperty(Iso2)?.GetValue(instance);

        if (value == null)
            return ValidationResult.Success;

        var number = value.ToString();
        if (number == null)
            return ValidationResult.Success;

        var request = new ValidationInputRequest
        {
            Type = ValidationType.KvK,
            Number = number,
            Iso2 = iso2Value?.ToString()
        };

        var service = new ValidationService();
        var result = service.ValidateNumber(request);

        if (result.IsValid)
            return ValidationResult.Success;

        return new ValidationResult(result.ErrorMessage);
    }
}
