/*
 * Routes a request to the validator that matches its Type and returns that validator's result.
 * When the number is invalid, the generic message is replaced with the validator's own error text.
 * The switch creates a new validator instance for each handled Type.
 */
using BRIGHT.Shared.Abstractions.NumberValidation;
using BRIGHT.Shared.Implementation.NumberValidation.Validators;

namespace BRIGHT.Shared.Implementation.NumberValidation;

public class ValidationService : IValidationService
{
    /// <summary>
    /// Kept as a field rather than a local, so it holds whichever validator the most recent handled
    /// call assigned; before any such call it is null.
    /// </summary>
    private INumberValidator numberValidator;
    public ValidationService()
    {
    }

    public IValidationOutputResult ValidateNumber(IValidationInputRequest request)
    {
        // The cast needs the concrete ValidationInputRequest; any other IValidationInputRequest
        // implementation throws InvalidCastException here.
        var requestInput = (ValidationInputRequest)request;

        // This default is returned unchanged when no validator has been assigned: invalid, with
        // the generic message.
        var result = new ValidationOutputResult();

        switch (requestInput.Type)
        {
            case ValidationType.UBN:
                numberValidator = new UBNNumberValidator();
                break;
            case ValidationType.BRS:
                numberValidator = new BRSNumberValidator();
                break;
            case ValidationType.BeslagNumber:
                numberValidator = new BeslagNumberValidator();
                break;
            case ValidationType.HitNumber:
                numberValidator = new HitNumberValidator();
                break;
            case ValidationType.HerdNO:
                numberValidator = new HerdNoNumberValidator();
                break;
            case ValidationType.CompanyNumber:
                numberValidator = new CompanyNumberValidator();
                break;
            case ValidationType.GLN:
                numberValidator = new GLNNumberValidator();
                break;
            case ValidationType.KvK: 
                numberValidator  = new KvKNumberValidator();
                break;
            case ValidationType.BTW:
                numberValidator = new BTWNumberValidator();
                break;
            case ValidationType.IBAN:
                numberValidator = new IBANNumberValidator();
                break;
            case ValidationType.BIC:
                numberValidator = new BICNumberValidator();
                break;
            case ValidationType.SteuerNr:
                numberValidator = new SteuerNumberValidator();
                break;
        }

        if (numberValidator != null)
        {
            // The cast needs validators to return ValidationOutputResult; each validator shown
            // builds its result that way.
            result = (ValidationOutputResult)numberValidator.ValidateNumber(request);


            if (!result.IsValid)
            {
                // Validators leave the generic constructor message in place, so the type-specific
                // text is only applied here, and only for invalid results.
                result.ErrorMessage = numberValidator.GetErrorMessage();
            }
        }

        return result;
    }
}
