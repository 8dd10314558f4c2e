namespace BRIGHT.Installer.Models;

/// <summary>
/// A migration folder: on disk (FullPath) or embedded (Resources, the manifest resource names).
/// </summary>
public class Directory(string name)
{
    public string Name { get; } = name;

    public string FullPath { get; set; } = string.Empty;

    public Version? Version { get; set; }

    public List<string> Resources { get; } = [];
}
