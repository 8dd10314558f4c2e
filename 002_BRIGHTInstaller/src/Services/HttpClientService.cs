/*
 * Fetches a JSON app catalogue over HTTP and returns only its active entries sorted by
 * ApplicationName, throwing when the body deserialises to null or no entry is active. Also offers
 * an extension that streams a download into a file, and a factory for plain HttpClient instances.
 */
using BRIGHT.Installer.Exceptions;
using BRIGHT.Installer.Models;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace BRIGHT.Installer.Services;

public static class HttpClientService
{
    public static async Task DownloadFileAsync(this HttpClient client, Uri uri, string fileName)
    {
        using var s = await client.GetStreamAsync(uri);
        // FileMode.Create overwrites any existing file at fileName, and both streams are disposed
        // when the method returns.
        using var fs = new FileStream(fileName, FileMode.Create);
        await s.CopyToAsync(fs);
    }

    public static async Task<IEnumerable<BrightApp>> GetBrightApps()
    {
        var appsJsonUrl = "https://downloads.vendor.example/product-wpf/apps.json";
        using var client = new HttpClient();
        var request = new HttpRequestMessage(HttpMethod.Get, appsJsonUrl);
        var httpResponse = await client.SendAsync(request);
        // Web defaults make property-name matching case-insensitive and camelCase, and
        // AllowTrailingCommas tolerates a trailing comma in the catalogue.
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { AllowTrailingCommas = true };
        var apps = await httpResponse.Content.ReadFromJsonAsync<List<BrightApp>>(options)
            ?? throw new NoBrightAppsFoundException(appsJsonUrl);
        // The check runs after the Active filter, so a list holding only inactive apps throws too.
        var activeApps = apps.Where(x => x.Active).OrderBy(x => x.ApplicationName).ToList();
        if (activeApps.Count == 0)
            throw new NoActiveBrightAppsException(appsJsonUrl);
        return activeApps;
    }

    public static HttpClient GetHttpClient() => new();
}
