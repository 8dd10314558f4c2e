/*
 * Validation result: a non-nullable validity flag plus nullable detail fields.
 */
namespace BRIGHT.Shared.Abstractions.NumberValidation;

public interface IValidationOutputResult
{
    bool IsValid { get; set; }
    int? CheckSum { get; set; }
    string? Role { get; set; }
    string? ErrorMessage { get; set; }
}
