using System;

namespace BRIGHT.Shared.Implementation.Helpers
{
    /// <summary>
    /// Only the listed codes count as existing, so a real ISO code missing from the list is
    /// rejected.
    /// </summary>
    public static class Iso2Checker
    {
        /// <summary>
        /// ISO2-Code lijst.
        /// </summary>
        private static readonly string[] _iso2Codes = [
            "NL", "DE", "BE", "DK", "ES", "FI", "FR", "GB", "EL", "IE", "IT", "LU", "PT", "SE", "AT", // Europese Unie
            "CN", "US", // Overige
            "CH", // Zwitserland
            "RO", "BG", "PL", "HU", "CZ", "LT", "LV", "AU", "HR", "EE", "ZM","KE","SK","UA","SI","RU","NZ","PK","GH","RS","TR","SA","MA","AE","LB","KZ","NO", "TT"];

    /// <summary>
        /// Controleren of de invoer een bestaande Iso2 code is.
        /// </summary>
        /// <param name="iso2Code">De Iso2 code.</param>
        /// <returns>True als het een bestaande Iso2 code is.</returns>
        public static bool IsExistingIso2Code(string iso2Code)
        {
            // Exact, case-sensitive match: "nl" is rejected, so callers must upper-case first.
            // Null returns false.
            return _iso2Codes.Contains(iso2Code);
        }
    }
}
