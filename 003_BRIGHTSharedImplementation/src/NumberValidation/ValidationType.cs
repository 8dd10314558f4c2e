/*
 * Enumerates number kinds by name; members take values 0 to 11 in declared order.
 */
namespace BRIGHT.Shared.Implementation.NumberValidation;

public enum ValidationType
{
    UBN,
    BRS, 
    BeslagNumber,
    HitNumber,
    HerdNO,
    CompanyNumber,
    GLN,
    KvK,
    SteuerNr,
    BTW,
    IBAN, 
    BIC
}
