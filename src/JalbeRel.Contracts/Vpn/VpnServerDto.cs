namespace JalbeRel.Contracts.Vpn;

/// <summary>
/// The "server" object of a config reply. The client reads nothing from it: the endpoint and keys
/// it connects with come in "config".
/// </summary>
public sealed record VpnServerDto;
