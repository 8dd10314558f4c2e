namespace BRIGHT.UpdateChecker.Exceptions;

public class InvalidConnectionStringException : Exception
{
    /// <summary>
    /// The string itself is left out of the message, as it may hold a password.
    /// </summary>
    public InvalidConnectionStringException(string connectionString)
        : base("The connection string is not valid.")
    {
    }
}
