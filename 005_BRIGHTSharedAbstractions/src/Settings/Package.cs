namespace BRIGHT.Shared.Abstractions.Settings;

/// <summary>
/// The product package a connection belongs to; the int value is the brightCode.
/// </summary>
public enum Package
{
    Unknown = 0,
    DEBUG = 1
}
