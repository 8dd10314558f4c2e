/*
 * Carries one validation request: which kind of number to check, the number text, an optional Iso2
 * value and a livestock-farmer flag that the beslag check reads.
 */
using BRIGHT.Shared.Abstractions.NumberValidation;

namespace BRIGHT.Shared.Implementation.NumberValidation;

public class ValidationInputRequest : IValidationInputRequest
{
    public required ValidationType Type { get; set; }
    public required string Number { get; set; }
    public string? Iso2 {  get; set; }
    public bool? IsLiveStockFarmer { get; set; }
}
