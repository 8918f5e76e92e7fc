/*
 * Absolute locations of the bundled runtime folder, client and Wintun library.
 */
namespace JalbeRel.Vpn.Runtime;

public sealed record BundledRuntimePaths(
    string RootDirectory,
    string ClientExecutablePath,
    string WintunLibraryPath);
