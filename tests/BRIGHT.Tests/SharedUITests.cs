/*
 * Tests the shared UI layer. A private model puts each number validation attribute on its own
 * property and runs them through DataAnnotations' Validator. The attributes must accept the same
 * valid numbers and reject the same invalid ones as the service tests; KvK also depends on a
 * country property, and Beslag on a livestock flag. DatabaseConnectionViewModel and its control
 * view model run with a fake database service and a SettingsService in a temp folder, so loading,
 * saving, form validation and the database lookup are checked without a server.
 */
using System.ComponentModel.DataAnnotations;
using BRIGHT.Shared.Abstractions.Database;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Settings;
using BRIGHT.Shared.UI.Attributes;
using BRIGHT.Shared.UI.ViewModels.Settings;
using Xunit;

namespace BRIGHT.Tests;

public class SharedUITests
{
    /// <summary>
    /// Each test sets one or two properties and leaves the rest null, and expects no errors for
    /// valid input. So every attribute here must accept a null value.
    /// </summary>
    private class Numbers
    {
        [UBNValidation] public string? Ubn { get; set; }
        [BRSValidation] public string? Brs { get; set; }
        [HitNumberValidation] public string? Hit { get; set; }
        [HerdNumberValidation] public string? Herd { get; set; }
        [CompanyNumberValidation] public string? Company { get; set; }
        [GLNValidation] public string? Gln { get; set; }
        [SteuerNumberValidation] public string? Steuer { get; set; }
        [BTWValidation] public string? Btw { get; set; }
        [IBANValidation] public string? Iban { get; set; }
        [BICValidation] public string? Bic { get; set; }
        /// <summary>
        /// The same attribute appears twice, without and with the livestock flag, so one model
        /// covers both modes.
        /// </summary>
        [BeslagNumberValidation(false)] public string? Beslag { get; set; }
        [BeslagNumberValidation(true)] public string? BeslagLivestock { get; set; }
        /// <summary>
        /// The attribute receives the name of the property that holds the country and reads that
        /// property's value while validating.
        /// </summary>
        [KvKValidation(nameof(Country))] public string? KvK { get; set; }
        public string? Country { get; set; }
    }

    /// <summary>
    /// Counts its calls, so a test can show that the server was never asked. Without an answer it
    /// returns "db" and "other"; with one, a test can hand back a pending or failed task.
    /// </summary>
    private class FakeDatabaseService(Func<Task<IReadOnlyList<string>>>? answer = null) : IDatabaseService
    {
        public int Calls { get; private set; }

        public Task<IReadOnlyList<string>> GetDatabasesAsync(IConnectionInfo connectionInfo)
        {
            Calls++;
            return answer?.Invoke() ?? Task.FromResult<IReadOnlyList<string>>(["db", "other"]);
        }
    }

    private static List<ValidationResult> Validate(Numbers model)
    {
        var results = new List<ValidationResult>();
        // validateAllProperties makes Validator run every validation attribute, not only Required.
        // The boolean result is ignored; the tests check the collected errors.
        Validator.TryValidateObject(model, new ValidationContext(model), results, validateAllProperties: true);
        return results;
    }

    /// <summary>
    /// Each test gets its own folder, so saved settings never leak between tests.
    /// </summary>
    private static string TempDir() => Directory.CreateTempSubdirectory("bright-ui-").FullName;

    [Theory]
    [InlineData(nameof(Numbers.Ubn), "1000009", "1000008")]
    [InlineData(nameof(Numbers.Brs), "123456783", "123456784")]
    [InlineData(nameof(Numbers.Hit), "276010010010001", "276990010010001")]
    [InlineData(nameof(Numbers.Herd), "E123", "X123")]
    [InlineData(nameof(Numbers.Company), "NL123", "QQ123")]
    [InlineData(nameof(Numbers.Gln), "1234567890128", "1234567890127")]
    [InlineData(nameof(Numbers.Steuer), "12/345/67890", "12-345-67890")]
    [InlineData(nameof(Numbers.Btw), "BE0123456749", "BE0123456748")]
    [InlineData(nameof(Numbers.Iban), "NL91ABNA0417164300", "NL92ABNA0417164300")]
    [InlineData(nameof(Numbers.Bic), "ABNANL2A", "AB1ANL2A")]
    [InlineData(nameof(Numbers.Beslag), "S12345678", "X12345678")]
    public void Attribute_AcceptsValidAndRejectsInvalidNumber(string property, string valid, string invalid)
    {
        var model = new Numbers();
        var setter = typeof(Numbers).GetProperty(property)!;

        setter.SetValue(model, valid);
        Assert.Empty(Validate(model));

        setter.SetValue(model, invalid);
        // Only the property set here can fail, as the others are null, so exactly one error is
        // expected.
        var error = Assert.Single(Validate(model));
        Assert.False(string.IsNullOrEmpty(error.ErrorMessage));
    }

    [Fact]
    public void KvKAttribute_ReadsCountryFromNamedProperty()
    {
        // The same 8-digit number passes with Country "NL" and gives one error with "BE", because
        // the attribute reads the country at validation time.
        var model = new Numbers { KvK = "12345678", Country = "NL" };
        Assert.Empty(Validate(model));

        model.Country = "BE";
        Assert.Single(Validate(model));
    }

    [Fact]
    public void BeslagAttribute_RejectsElevenCharactersOnlyForLivestockFarmer()
    {
        // "BE123456789" is 11 characters long: without the livestock flag it passes, and with it
        // there is one error.
        Assert.Empty(Validate(new Numbers { Beslag = "BE123456789" }));
        Assert.Single(Validate(new Numbers { BeslagLivestock = "BE123456789" }));
    }

    [Fact]
    public async Task ViewLoaded_FillsFormFromSavedSettings()
    {
        string dir = TempDir();
        var saved = new AppSettings
        {
            ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.SQL, Server = "srv", Username = "usr", Password = "pw", Database = "db" }
        };
        new SettingsService(dir).SaveAppSettings(saved);
        // The view model gets its own SettingsService on the same folder, so the form can only be
        // filled from the file saved above.
        var vm = new DatabaseConnectionViewModel(new FakeDatabaseService(), new SettingsService(dir));

        // The password comes back as "pw", so loading decrypts what saving encrypted.
        await vm.ViewLoadedCommand.ExecuteAsync(null);

        Assert.Equal("srv", vm.Connection.Form.Server);
        Assert.Equal("usr", vm.Connection.Form.Username);
        Assert.Equal("pw", vm.Connection.Form.Password);
        Assert.Equal("db", vm.Connection.Form.Database);
    }

    [Fact]
    public async Task SaveConnection_WithRequiredFieldEmpty_AsksForFieldsAndSavesNothing()
    {
        string dir = TempDir();
        var vm = new DatabaseConnectionViewModel(new FakeDatabaseService(), new SettingsService(dir));
        await vm.ViewLoadedCommand.ExecuteAsync(null);

        // Nothing saved: the form has the default server and user but no password.
        await vm.SaveConnectionCommand.ExecuteAsync(null);

        Assert.Equal("Vul alle verplichte velden in.", vm.FeedbackMessage);
        Assert.True(vm.Connection.Form.HasErrors);
        // LoadAppSettings still returns settings when nothing was saved, and their Server is null,
        // which shows that the save was skipped.
        Assert.Null(new SettingsService(dir).LoadAppSettings<AppSettings>()!.ConnectionInfo.Server);
    }

    [Fact]
    public void Form_RequiresDatabaseOnlyWhileDatabaseIsRequired()
    {
        var form = new DatabaseConnectionForm { Server = "s", Username = "u", Password = "p" };

        // IsDatabaseRequired starts true, so the missing Database is an error. Validate must run
        // again after the flag changes for HasErrors to update.
        form.Validate();
        Assert.True(form.HasErrors);

        form.IsDatabaseRequired = false;
        form.Validate();
        Assert.False(form.HasErrors);
    }

    [Fact]
    public async Task SaveConnection_WhenServerUnreachable_ShowsFeedbackAndSavesNothing()
    {
        string dir = TempDir();
        var vm = new DatabaseConnectionViewModel(new FakeDatabaseService(), new SettingsService(dir));
        await vm.ViewLoadedCommand.ExecuteAsync(null);
        vm.Connection.Form.Server = "127.0.0.1,1";
        vm.Connection.Form.Username = "u";
        vm.Connection.Form.Password = "p";
        vm.Connection.Form.Database = "db";

        await vm.SaveConnectionCommand.ExecuteAsync(null);

        Assert.False(string.IsNullOrEmpty(vm.FeedbackMessage));
        Assert.NotEqual("Vul alle verplichte velden in.", vm.FeedbackMessage);
        // IsSaving must be reset after a failed save, or the view would stay in its saving state.
        Assert.False(vm.IsSaving);
        Assert.Null(new SettingsService(dir).LoadAppSettings<AppSettings>()!.ConnectionInfo.Server);
    }

    [Fact]
    public async Task ControlViewModel_NewServerClearsChosenDatabaseAndList()
    {
        var vm = new DatabaseConnectionControlViewModel(new FakeDatabaseService());
        await vm.InitializeAsync(new ConnectionInfo { Server = "srv", Username = "u", Password = "p", Database = "db" });
        // The fake's default answer fills Databases with "db" and "other".
        await vm.LoadDatabasesOnDemandAsync();
        Assert.Equal(["db", "other"], vm.Databases);

        vm.Form.Server = "srv2";

        // The server change alone clears Database and Databases at once, with nothing awaited in
        // between.
        Assert.Equal(string.Empty, vm.Form.Database);
        Assert.Empty(vm.Databases);

        // A lookup still running for the old server drops its answer.
        var pending = new TaskCompletionSource<IReadOnlyList<string>>();
        vm = new DatabaseConnectionControlViewModel(new FakeDatabaseService(() => pending.Task));
        await vm.InitializeAsync(new ConnectionInfo { Server = "srv", Username = "u", Password = "p" });
        // The lookup is not awaited, so the server changes while it waits on the pending task. Its
        // late answer of "old" must then be dropped.
        Task lookup = vm.LoadDatabasesOnDemandAsync();
        vm.Form.Server = "srv2";
        pending.SetResult(["old"]);
        await lookup;
        Assert.Empty(vm.Databases);
    }

    [Fact]
    public async Task ControlViewModel_LookupThatFails_ShowsTheError()
    {
        var vm = new DatabaseConnectionControlViewModel(new FakeDatabaseService(
            () => Task.FromException<IReadOnlyList<string>>(new InvalidOperationException("Login failed"))));
        await vm.InitializeAsync(new ConnectionInfo { Server = "srv", Username = "u", Password = "p" });

        await vm.LoadDatabasesOnDemandAsync();

        // The exception's message is shown as feedback word for word, and the list stays empty.
        Assert.Equal("Login failed", vm.FeedbackMessage);
        Assert.Empty(vm.Databases);
    }

    [Fact]
    public async Task ControlViewModel_LookupWithFieldMissing_ClearsListWithoutAskingServer()
    {
        var service = new FakeDatabaseService();
        var vm = new DatabaseConnectionControlViewModel(service);
        // The password is missing, so the lookup clears the list and returns without calling the
        // service; Calls stays 0.
        await vm.InitializeAsync(new ConnectionInfo { Server = "srv", Username = "u" });

        await vm.LoadDatabasesOnDemandAsync();

        Assert.Equal(0, service.Calls);
        Assert.Empty(vm.Databases);
    }
}
