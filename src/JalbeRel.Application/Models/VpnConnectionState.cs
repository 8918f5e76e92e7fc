/*
 * Connection states with fixed integer values, from Disconnected through Failed.
 */
namespace JalbeRel.Application.Models;

public enum VpnConnectionState
{
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Failed = 3
}
