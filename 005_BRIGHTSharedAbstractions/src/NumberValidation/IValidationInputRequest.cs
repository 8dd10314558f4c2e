/*
 * Validation input: a non-nullable number string plus two nullable optional fields.
 */
namespace BRIGHT.Shared.Abstractions.NumberValidation;

public interface IValidationInputRequest
{
    string Number { get; set; }
    string? Iso2 { get; set; }
    bool? IsLiveStockFarmer { get; set; }
}
