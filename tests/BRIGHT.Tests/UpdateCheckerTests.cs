/*
 * Tests cover UpdateService's failures before a working setup, the SQL helper that turns named
 * parameters into positional ones, and app cast parsing, all without a real database or update
 * server. Each service test builds a fresh service whose UpdateError handler adds every raised
 * event to a list, so assertions check both return values and the reported errors. The app cast
 * test serves a fixed document once over loopback and awaits that serving task after loading.
 */
using System.Text;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.UpdateChecker.EventArguments;
using BRIGHT.UpdateChecker.Exceptions;
using BRIGHT.UpdateChecker.ExtensionsMethods;
using BRIGHT.UpdateChecker.Models;
using BRIGHT.UpdateChecker.Services;
using Microsoft.Data.SqlClient;
using Xunit;

namespace BRIGHT.Tests;

public class UpdateCheckerTests
{
    private const string AppCastUrl = "http://127.0.0.1:1/appcast.xml";

    // These paths stop before Init, whose timer (a DispatcherTimer) cannot run here, and before
    // ShowUpdateInfoWindow, so neither the timer service nor the service provider is needed.
    private static (UpdateService Service, List<UpdateErrorEventArgs> Errors) NewService()
    {
        var service = new UpdateService(null!, null!);
        var errors = new List<UpdateErrorEventArgs>();
        // The handler must return a task, so it returns a completed one after recording the event.
        service.UpdateError += (_, e) => { errors.Add(e!); return Task.CompletedTask; };
        return (service, errors);
    }

    [Fact]
    public async Task Initialize_WithoutValidConnectionString_ReturnsFalseAndRaisesUpdateError()
    {
        var (service, errors) = NewService();

        // One call uses the access path overload with a whitespace-only path. The other uses the
        // server overload with an empty database name. Each is expected to fail on its connection
        // string.
        Assert.False(await service.Initialize(AppCastUrl, accessPath: " ", Package.DEBUG, Package.DEBUG));
        Assert.False(await service.Initialize(AppCastUrl, "127.0.0.1,1", sqlDatabase: "", "sa", "secret", Package.DEBUG, Package.DEBUG));

        // Exactly one error per failed Initialize call.
        Assert.Equal(2, errors.Count);
        Assert.All(errors, e =>
        {
            Assert.Equal("The connectionstring was invalid.", e.Message);
            Assert.IsType<InvalidConnectionStringException>(e.Exception);
        });
    }

    [Fact]
    public async Task CheckForUpdatesAndBeginUpdate_BeforeInitialize_RaiseUpdateError()
    {
        var (service, errors) = NewService();

        // CheckForUpdates returns nothing, so only the error list shows its failure.
        await service.CheckForUpdates();
        Assert.False(await service.BeginUpdate());

        Assert.Equal(2, errors.Count);
        Assert.All(errors, e => Assert.IsType<InitializationException>(e.Exception));
    }

    [Fact]
    public void ConvertNamedParametersToPositionalParameters_BindsInOrderOfAppearance()
    {
        // @Progress appears twice and @InitializedUserName not at all, which exercises both
        // duplicate and unused names.
        using var command = new SqlCommand("UPDATE TblDnetUpdate SET Progress = @Progress WHERE [Version] = @Version AND Progress = @Progress - 1");
        command.AddParameterWithValue("@Version", "1.2.0");
        command.AddParameterWithValue("@InitializedUserName", "PC\\user");
        command.AddParameterWithValue("@Progress", 2);

        command.ConvertNamedParametersToPositionalParameters();

        Assert.Equal("UPDATE TblDnetUpdate SET Progress = ? WHERE [Version] = ? AND Progress = ? - 1", command.CommandText);
        // Values follow placeholder order: @Progress (2), @Version ("1.2.0"), @Progress again (2).
        // The unused user name parameter is dropped.
        Assert.Equal(new object[] { 2, "1.2.0", 2 }, command.Parameters.Cast<SqlParameter>().Select(p => p.Value));
    }

    [Fact]
    public async Task AppCast_LoadFromUrl_ReadsChannelAndFirstItem()
    {
        const string appCast = """
            <?xml version="1.0" encoding="utf-8"?>
            <rss version="2.0" xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle">
              <channel>
                <title>BRIGHT</title>
                <link>https://downloads.example/BRIGHT.zip</link>
                <forceFrameworkUpdate>true</forceFrameworkUpdate>
                <item>
                  <title>1.2.0</title>
                  <enclosure url="https://downloads.example/BRIGHT.Installer.exe" sparkle:version="1.2.0" />
                </item>
                <item>
                  <title>1.1.0</title>
                  <enclosure url="https://downloads.example/BRIGHT.Installer.exe" sparkle:version="1.1.0" />
                </item>
              </channel>
            </rss>
            """;
        var (baseUrl, serving) = Loopback.ServeOnce(Encoding.UTF8.GetBytes(appCast));

        var loaded = await AppCast.LoadFromUrl(baseUrl + "appcast.xml");
        // Awaiting the serving task also surfaces any failure on the server side.
        await serving;

        Assert.Equal("https://downloads.example/BRIGHT.zip", loaded.Channel.Link);
        Assert.True(loaded.Channel.ForceFrameworkUpdate);
        // Item is the first item, 1.2.0, not the later 1.1.0.
        Assert.Equal("1.2.0", loaded.Channel.Item!.Enclosure!.Version);
    }
}
