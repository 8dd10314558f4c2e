/*
 * Tests the shared services without a database server. ValidationService is checked per number
 * type and for an unknown type. SettingsService saves and loads through a temp folder, hands out
 * copies, keeps unknown keys and encrypts credentials. ConnectionInfo builds or refuses connection
 * strings. The database, license and connection checks are run against a loopback port where
 * nothing listens, so each failure path runs without a server.
 */
using System.Text.Json;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Database;
using BRIGHT.Shared.Implementation.Helpers;
using BRIGHT.Shared.Implementation.License;
using BRIGHT.Shared.Implementation.NumberValidation;
using BRIGHT.Shared.Implementation.Settings;
using Xunit;

namespace BRIGHT.Tests;

public class SharedImplementationTests
{
    // Nothing listens on port 1 of this machine.
    private static ConnectionInfo Unreachable() => new()
    {
        ConnectionType = ConnectionType.SQL, Server = "127.0.0.1,1", Database = "db", Username = "u", Password = "p"
    };

    /// <summary>
    /// Each row gives a number that must pass and one that must fail. The failing number differs
    /// from the passing one in one or two characters, or for KvK in length. Only KvK gets a
    /// country, "NL"; livestock is null in every row.
    /// </summary>
    [Theory]
    [InlineData(ValidationType.UBN, "1000009", "1000008", null, null)]
    [InlineData(ValidationType.BRS, "123456783", "123456784", null, null)]
    [InlineData(ValidationType.BeslagNumber, "S12345678", "X12345678", null, null)]
    [InlineData(ValidationType.HitNumber, "276010010010001", "276990010010001", null, null)]
    [InlineData(ValidationType.HerdNO, "E123", "X123", null, null)]
    [InlineData(ValidationType.CompanyNumber, "NL123", "QQ123", null, null)]
    [InlineData(ValidationType.GLN, "1234567890128", "1234567890127", null, null)]
    [InlineData(ValidationType.KvK, "12345678", "1234567", "NL", null)]
    [InlineData(ValidationType.SteuerNr, "12/345/67890", "12-345-67890", null, null)]
    [InlineData(ValidationType.BTW, "DE123456788", "DE123456789", null, null)]
    [InlineData(ValidationType.IBAN, "NL91ABNA0417164300", "NL92ABNA0417164300", null, null)]
    [InlineData(ValidationType.BIC, "ABNANL2A", "AB1ANL2A", null, null)]
    public void ValidationService_ValidatesEachType(ValidationType type, string valid, string invalid, string? iso2, bool? livestock)
    {
        var service = new ValidationService();

        var ok = service.ValidateNumber(new ValidationInputRequest { Type = type, Number = valid, Iso2 = iso2, IsLiveStockFarmer = livestock });
        var bad = service.ValidateNumber(new ValidationInputRequest { Type = type, Number = invalid, Iso2 = iso2, IsLiveStockFarmer = livestock });

        Assert.True(ok.IsValid);
        Assert.False(bad.IsValid);
        Assert.False(string.IsNullOrEmpty(bad.ErrorMessage));
        // Unknown types get the generic message (next test), so a different message shows that the
        // type's own check rejected the number.
        Assert.NotEqual("Er is iets mis gegaan", bad.ErrorMessage);
    }

    [Fact]
    public void ValidationService_UnknownTypeGivesTheGenericResult()
    {
        // Casting 99 makes a ValidationType the service has no validator for.
        var result = new ValidationService().ValidateNumber(new ValidationInputRequest { Type = (ValidationType)99, Number = "1" });

        Assert.False(result.IsValid);
        Assert.Equal("Er is iets mis gegaan", result.ErrorMessage);
    }

    [Fact]
    public void SettingsService_SavesAndLoadsAppSettingsWithEncryptedCredentials()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var settings = new AppSettings { ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.SQL, Server = "srv", Username = "user-name", Password = "pass-word" } };
        // AppCastUrl checks that non-connection settings survive the round trip alongside the
        // connection.
        settings.Settings.AppCastUrl = "http://127.0.0.1/appcast.xml";

        new SettingsService(folder).SaveAppSettings(settings);
        var json = File.ReadAllText(Path.Combine(folder, "Config", "appsettings.json"));
        // A second SettingsService loads the settings, so the values come from the file and not
        // from the saving instance.
        var loaded = new SettingsService(folder).LoadAppSettings<AppSettings>()!;

        // The username and password are not in the file as plain text, yet load back unchanged, so
        // SettingsService encrypts them on save and decrypts them on load.
        Assert.DoesNotContain("user-name", json);
        Assert.DoesNotContain("pass-word", json);
        Assert.Equal("user-name", loaded.ConnectionInfo.Username);
        Assert.Equal("pass-word", loaded.ConnectionInfo.Password);
        Assert.Equal("srv", loaded.ConnectionInfo.Server);
        Assert.Equal("http://127.0.0.1/appcast.xml", loaded.Settings.AppCastUrl);
    }

    [Fact]
    public async Task SettingsService_HandsOutCopiesOfTheConnection()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var service = new SettingsService(folder);
        await service.SaveAppSettingsAsync(new AppSettings { ConnectionInfo = new ConnectionInfo { Server = "first" } });

        var copy = await service.GetConnectionInfoAsync();
        // Changing the returned object must reach neither the service's own connection nor the
        // saved file.
        copy!.Server = "changed";

        Assert.Equal("first", service.GetConnectionInfo()!.Server);
        Assert.Equal("first", service.LoadAppSettings<AppSettings>()!.ConnectionInfo.Server);
    }

    [Fact]
    public void SettingsService_KeepsUnknownKeysAndRejectsMalformedJson()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(folder, "Config", "appsettings.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, """{ "Settings": { "AppCastUrl": "a", "Extra": 5 } }""");
        var service = new SettingsService(folder);

        // A load and save round trip keeps "Extra", a key AppSettings has no property for. The
        // expected text, with a space after the colon, also matches the saved JSON's layout.
        service.SaveAppSettings(service.LoadAppSettings<AppSettings>()!);
        Assert.Contains("\"Extra\": 5", File.ReadAllText(path));

        File.WriteAllText(path, "{ broken");
        // ThrowsAny also accepts exceptions derived from JsonException.
        Assert.ThrowsAny<JsonException>(() => new SettingsService(folder).LoadAppSettings<AppSettings>());
    }

    [Fact]
    public void ConnectionInfo_BuildsTheSqlConnectionStringFromItsFields()
    {
        // The semicolon in the password would split a connection string unless it is quoted or
        // escaped. Parsing the string back with SqlConnectionStringBuilder and getting "p;w" shows
        // it was.
        var connectionString = new ConnectionInfo { ConnectionType = ConnectionType.SQL, Server = "srv", Database = "db", Username = "u", Password = "p;w" }.GetConnectionString();

        var builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
        Assert.Equal("srv", builder.DataSource);
        Assert.Equal("db", builder.InitialCatalog);
        Assert.Equal("u", builder.UserID);
        Assert.Equal("p;w", builder.Password);
        // A username and password mean SQL login, so integrated security must be off.
        Assert.False(builder.IntegratedSecurity);
    }

    [Fact]
    public void ConnectionInfo_MissingFieldsAndOtherTypesThrow()
    {
        // The first call lacks Database and the second lacks Password; both throw. Without
        // Database but with IsDatabaseRequired false, a string is still built. These cases leave
        // ConnectionType at its default, which builds an SQL string, whereas ProvConnect throws
        // NotSupportedException.
        Assert.Throws<InvalidOperationException>(() => new ConnectionInfo { Server = "srv", Username = "u", Password = "p" }.GetConnectionString());
        Assert.Throws<InvalidOperationException>(() => new ConnectionInfo { Server = "srv", Database = "db", Username = "u" }.GetConnectionString());
        Assert.NotEmpty(new ConnectionInfo { Server = "srv", Username = "u", Password = "p", IsDatabaseRequired = false }.GetConnectionString());
        Assert.Throws<NotSupportedException>(() => new ConnectionInfo { ConnectionType = ConnectionType.ProvConnect }.GetConnectionString());
    }

    [Fact]
    public async Task ConnectionInfo_IsNotValidWhereNothingListens()
    {
        // The same failure is reported in two ways: IsValidConnection returns false, while
        // ValidateConnectionAsync throws.
        Assert.False(await Unreachable().IsValidConnection());
        await Assert.ThrowsAnyAsync<Exception>(() => Unreachable().ValidateConnectionAsync());
    }

    [Fact]
    public async Task DatabaseService_GivesNoDatabasesWhereNothingListensAndRestoresTheCaller()
    {
        var connection = Unreachable();

        // A connection failure gives an empty list instead of an exception. The caller's object
        // must come back with Database "db" and IsDatabaseRequired true, because the caller keeps
        // using it after the lookup.
        var databases = await new DatabaseService().GetDatabasesAsync(connection);

        Assert.Empty(databases);
        Assert.Equal("db", connection.Database);
        Assert.True(connection.IsDatabaseRequired);
    }

    [Fact]
    public async Task LicenseService_NeedsAnOpenConnection()
    {
        var service = new LicenseService(new LicenseRepository());

        // License queries throw before any OpenConnection and again after a failed one. A failed
        // open returns false instead of throwing.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.GetAllActiveLicenseModules(true));
        Assert.False(await service.OpenConnection(Unreachable()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.GetAllActiveLicenseModules(true));
    }

    [Fact]
    public void LicenseStore_FindsAnActiveLicenseByNumber()
    {
        var store = new LicenseStore();
        Assert.False(store.GetActiveLicense(7));

        // Before this call, no number is active. Afterwards only 7 and 9 are found, so 8 still
        // gives false.
        store.SetActiveLicenses([new LicenseModule { Number = 7 }, new LicenseModule { Number = 9 }]);

        Assert.True(store.GetActiveLicense(7));
        Assert.False(store.GetActiveLicense(8));
    }

    [Fact]
    public void VersionHelper_GetVersion_GivesMajorMinorBuild()
    {
        // Accepts three numeric parts with an optional debug suffix, such as "1.2.0" or
        // "1.2.0-DEBUG", and no fourth part.
        Assert.Matches(@"^\d+\.\d+\.\d+(-DEBUG)?$", VersionHelper.GetVersion());
    }
}
