/*
 * Renders an AmneziaWG profile as a WireGuard-style text config and writes it to a .conf file
 * named after its label under the machine-wide application data folder, returning the path.
 * BuildConfig writes an Interface section and a Peer section and leaves out optional settings that
 * are unset. FilterAllowedIps drops IPv6 routes when the profile has no IPv6 address.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Infrastructure.Configuration;

namespace JalbeRel.Infrastructure.Vpn;

public sealed class AmneziaWgProfileWriter : IAmneziaWgProfileWriter
{
    /// <summary>
    /// Passing false leaves out the byte order mark, so the file starts directly with the section
    /// header.
    /// </summary>
    private static readonly UTF8Encoding Utf8WithoutBom = new(false);
    private AmneziaWgProfileWriterOptions options;

    public AmneziaWgProfileWriter(AmneziaWgProfileWriterOptions options)
        => this.options = options;

    public async Task<string> WriteAsync(AmneziaWgProfile profile, CancellationToken cancellationToken = default)
    {
        var baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalbeRel", "vpn");
        Directory.CreateDirectory(baseDir);

        // The name depends only on the label, so writing a profile with the same label replaces
        // the earlier file.
        var fileName = BuildProfileFileName(profile) + ".conf";
        var path = Path.Combine(baseDir, fileName);
        var content = BuildConfig(profile);

        // WriteAllTextAsync creates the file or overwrites it in full.
        await File.WriteAllTextAsync(path, content, Utf8WithoutBom, cancellationToken);
        return path;
    }

    /// <summary>
    /// Lowercases the label and turns whitespace into dashes after dropping characters that are
    /// invalid in file names. For example, " My Server " becomes "amneziawg-my-server". A blank
    /// label, or one with nothing left after cleaning, falls back to "zalvorio".
    /// </summary>
    private static string BuildProfileFileName(AmneziaWgProfile profile)
    {
        var raw = string.IsNullOrWhiteSpace(profile.Label)
            ? "zalvorio"
            : profile.Label.Trim().ToLowerInvariant();

        var sanitized = new StringBuilder(raw.Length);
        foreach (var ch in raw)
        {
            // The invalid-character set is fetched anew for each character; a dropped character
            // leaves no gap and no dash.
            if (Path.GetInvalidFileNameChars().Contains(ch))
            {
                continue;
            }

            sanitized.Append(char.IsWhiteSpace(ch) ? '-' : ch);
        }

        // Trimming removes dashes left at the ends; for example "/ x" loses the slash, its space
        // turns into a dash, and "-x" becomes "x".
        var normalized = sanitized.ToString().Trim('-');
        return !string.IsNullOrWhiteSpace(normalized) ? $"amneziawg-{normalized}" : "zalvorio";
    }

    private string BuildConfig(AmneziaWgProfile profile)
    {
        var builder = new StringBuilder();
        var allowedIps = FilterAllowedIps(profile);

        builder.AppendLine("[Interface]");
        builder.AppendLine($"PrivateKey = {profile.PrivateKey}");
        builder.AppendLine($"Address = {string.Join(", ", profile.Address)}");
        // MTU is always written and comes from the options (1280 unless configured), not from the
        // profile.
        builder.AppendLine($"MTU = {this.options.Mtu}");
        // An empty DNS list leaves the line out entirely.
        if (profile.Dns.Count > 0)
        {
            builder.AppendLine($"DNS = {string.Join(", ", profile.Dns)}");
        }

        // Each numeric Jc, Jmin, Jmax and S1 to S4 setting is written only when it has a value.
        if (profile.Jc is not null)
        {
            builder.AppendLine($"Jc = {profile.Jc}");
        }
        if (profile.Jmin is not null)
        {
            builder.AppendLine($"Jmin = {profile.Jmin}");
        }
        if (profile.Jmax is not null)
        {
            builder.AppendLine($"Jmax = {profile.Jmax}");
        }
        if (profile.S1 is not null)
        {
            builder.AppendLine($"S1 = {profile.S1}");
        }
        if (profile.S2 is not null)
        {
            builder.AppendLine($"S2 = {profile.S2}");
        }
        if (profile.S3 is not null)
        {
            builder.AppendLine($"S3 = {profile.S3}");
        }
        if (profile.S4 is not null)
        {
            builder.AppendLine($"S4 = {profile.S4}");
        }
        // The H1 to H4 strings are skipped when null, empty or whitespace.
        if (!string.IsNullOrWhiteSpace(profile.H1))
        {
            builder.AppendLine($"H1 = {profile.H1}");
        }
        if (!string.IsNullOrWhiteSpace(profile.H2))
        {
            builder.AppendLine($"H2 = {profile.H2}");
        }
        if (!string.IsNullOrWhiteSpace(profile.H3))
        {
            builder.AppendLine($"H3 = {profile.H3}");
        }
        if (!string.IsNullOrWhiteSpace(profile.H4))
        {
            builder.AppendLine($"H4 = {profile.H4}");
        }

        builder.AppendLine();
        builder.AppendLine("[Peer]");
        builder.AppendLine($"PublicKey = {profile.ServerPublicKey}");
        // The preshared key line appears only when a key is given.
        if (!string.IsNullOrWhiteSpace(profile.PresharedKey))
        {
            builder.AppendLine($"PresharedKey = {profile.PresharedKey}");
        }

        // AllowedIPs uses the filtered list, not the profile's raw routes.
        builder.AppendLine($"AllowedIPs = {string.Join(", ", allowedIps)}");
        builder.AppendLine($"Endpoint = {profile.Endpoint}");
        // Keepalive is left out when null.
        if (profile.PersistentKeepalive is not null)
        {
            builder.AppendLine($"PersistentKeepalive = {profile.PersistentKeepalive}");
        }

        return builder.ToString();
    }

    private static IReadOnlyList<string> FilterAllowedIps(AmneziaWgProfile profile)
    {
        // Without an IPv6 interface address, IPv6 routes are dropped.
        var hasIpv6Address = profile.Address.Any(IsIpv6Cidr);
        if (hasIpv6Address)
        {
            return profile.AllowedIps;
        }

        return profile.AllowedIps
            .Where(route => !IsIpv6Cidr(route))
            .ToArray();
    }

    private static bool IsIpv6Cidr(string value)
    {
        var slash = value.IndexOf('/');
        // The prefix length after the slash is cut off before parsing, so "fd00::2/128" is tested
        // as "fd00::2"; text that does not parse counts as not IPv6, so the filter keeps it.
        var ipText = slash >= 0 ? value[..slash] : value;

        return IPAddress.TryParse(ipText, out var ip) && ip.AddressFamily == AddressFamily.InterNetworkV6;
    }
}
