/*
 * Three connection kinds, chosen through IConnectionInfo.ConnectionType; SQL is the zero default.
 */
namespace BRIGHT.Shared.Abstractions.Settings;

public enum ConnectionType
{
    SQL,
    Access,
    ProvConnect
}
