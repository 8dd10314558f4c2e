using System.Data.Common;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;

namespace BRIGHT.UpdateChecker.ExtensionsMethods;

public static class UpdaterExtensions
{
    /// <summary>
    /// Built with the provider-neutral builder, so it also runs where OLE DB does not.
    /// </summary>
    public static string BuildAccessConnectionString(string accessPath) =>
        new DbConnectionStringBuilder { ["Provider"] = "Microsoft.ACE.OLEDB.12.0", ["Data Source"] = accessPath }.ConnectionString;

    public static string BuildSqlConnectionString(string sqlServer, string sqlDatabase, string sqlUsername, string sqlPassword) =>
        new SqlConnectionStringBuilder
        {
            DataSource = sqlServer,
            InitialCatalog = sqlDatabase,
            IntegratedSecurity = false,
            UserID = sqlUsername,
            Password = sqlPassword
        }.ConnectionString;

    /// <summary>
    /// Parses, and names a provider and a data source.
    /// </summary>
    public static bool IsValidAccessConnectionString(this string connectionString)
    {
        var builder = new DbConnectionStringBuilder();
        try
        {
            builder.ConnectionString = connectionString;
        }
        catch (ArgumentException)
        {
            return false;
        }

        return builder.TryGetValue("Provider", out var provider) && !string.IsNullOrWhiteSpace(provider as string)
            && builder.TryGetValue("Data Source", out var dataSource) && !string.IsNullOrWhiteSpace(dataSource as string);
    }

    /// <summary>
    /// Parses, and names a server, a database and a user.
    /// </summary>
    public static bool IsValidSqlConnectionString(this string connectionString)
    {
        try
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            return !string.IsNullOrWhiteSpace(builder.DataSource)
                && !string.IsNullOrWhiteSpace(builder.InitialCatalog)
                && !string.IsNullOrWhiteSpace(builder.UserID);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    public static void AddParameterWithValue(this DbCommand command, string name, object? value)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = name;
        parameter.Value = value ?? DBNull.Value;
        command.Parameters.Add(parameter);
    }

    /// <summary>
    /// For providers that bind by position (OLE DB): each @Name in the text that has a parameter
    /// becomes ?, and the parameters are put in the order they appear. A name used twice is bound
    /// twice (a clone), and a parameter the text does not use is dropped.
    /// </summary>
    public static void ConvertNamedParametersToPositionalParameters(this DbCommand command)
    {
        var named = command.Parameters.Cast<DbParameter>()
            .ToDictionary(p => p.ParameterName.TrimStart('@'), StringComparer.OrdinalIgnoreCase);
        var positional = new List<DbParameter>();

        command.CommandText = Regex.Replace(command.CommandText, @"@(\w+)", match =>
        {
            if (!named.TryGetValue(match.Groups[1].Value, out var parameter))
                return match.Value;

            positional.Add(positional.Contains(parameter) ? (DbParameter)((ICloneable)parameter).Clone() : parameter);
            return "?";
        });

        command.Parameters.Clear();
        command.Parameters.AddRange(positional.ToArray());
    }

    /// <summary>
    /// Reads the body of a GET as text, synchronously.
    /// </summary>
    public static string GetString(this HttpClient httpClient, Uri uri)
    {
        using var response = httpClient.Send(new HttpRequestMessage(HttpMethod.Get, uri));
        response.EnsureSuccessStatusCode();
        using var reader = new StreamReader(response.Content.ReadAsStream());
        return reader.ReadToEnd();
    }
}
