/*
 * Sends the value, as a string, to the shared service as a beslag-number request that also carries
 * the flag fixed when the attribute is applied. Null input is accepted as valid.
 */
using BRIGHT.Shared.Implementation.NumberValidation;
using System.ComponentModel.DataAnnotations;

namespace BRIGHT.Shared.UI.Attributes;

/// <summary>
/// Checks a number as a beslag number. IsLiveStock is passed to the service as IsLiveStockFarmer.
/// </summary>
public class BeslagNumberValidationAttribute : ValidationAttribute
{
    /// <summary>
    /// Read-only after construction, so the flag is fixed per attribute usage and cannot vary per
    /// validated object.
    /// </summary>
    public bool IsLiveStock { get; }

    public BeslagNumberValidationAttribute(bool isLiveStock)
    {
        IsLiveStock = isLiveStock;
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        if (value == null)
            return ValidationResult.Success;

        var number = value.ToString();
        if (number == null)
            return ValidationResult.Success;

        var request = new ValidationInputRequest
        {
            Type = ValidationType.BeslagNumber,
            Number = number,
            IsLiveStockFarmer = IsLiveStock
        };

        var service = new ValidationService();
        var result = service.ValidateNumber(request);

        if (result.IsValid)
            return ValidationResult.Success;

        // A failed check reports the service's message unchanged.
        return new ValidationResult(result.ErrorMessage);
    }
}
