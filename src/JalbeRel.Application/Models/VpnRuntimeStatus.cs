/*
 * Runtime status values numbered like VpnConnectionState but declared as a separate type.
 */
namespace JalbeRel.Application.Models;

public enum VpnRuntimeStatus
{
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Failed = 3
}
