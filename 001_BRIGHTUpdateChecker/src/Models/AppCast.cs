using System.Net.Http;
using System.Xml.Serialization;

namespace BRIGHT.UpdateChecker.Models;

/// <summary>
/// The appcast the updater reads, as the installer arguments need it: the channel's download link
/// and framework flag, and the item's version.
/// </summary>
[XmlRoot("rss")]
public class AppCast
{
    private const string SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";

    [XmlElement("channel")]
    public AppCastChannel Channel { get; set; } = new();

    public static async Task<AppCast> LoadFromUrl(string url)
    {
        using var httpClient = new HttpClient();
        await using var stream = await httpClient.GetStreamAsync(url);

        return (AppCast)new XmlSerializer(typeof(AppCast)).Deserialize(stream)!;
    }

    public class AppCastChannel
    {
        [XmlElement("link")]
        public string? Link { get; set; }

        [XmlElement("forceFrameworkUpdate")]
        public bool ForceFrameworkUpdate { get; set; }

        /// <summary>
        /// The first item of the channel.
        /// </summary>
        [XmlElement("item")]
        public AppCastChannelItem? Item { get; set; }
    }

    public class AppCastChannelItem
    {
        [XmlElement("enclosure")]
        public AppCastEnclosure? Enclosure { get; set; }
    }

    public class AppCastEnclosure
    {
        [XmlAttribute("version", Namespace = SparkleNamespace)]
        public string? Version { get; set; }
    }
}
