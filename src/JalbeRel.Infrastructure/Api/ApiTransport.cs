/*
 * Builds an HttpClient that reaches the API at one fixed HTTPS IP address, sends a configured DNS
 * name as the Host header and accepts the server only if its certificate lists an expected DNS
 * name. ValidateOptions checks the base URL and every name setting before anything is built.
 * CreateClient wires a SocketsHttpHandler whose connect callback dials only that IP and runs TLS
 * itself, wrapped by ApiOriginHandler, which rejects requests for other origins or paths and pins
 * HTTP/1.1. ConfigureClient applies the same base address, version and Host defaults to a client
 * built elsewhere, without the connection limits. IsTrustedServerCertificate replaces the
 * platform's host-name check with its own Subject Alternative Name match.
 */
using System.Formats.Asn1;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using JalbeRel.Infrastructure.Configuration;

namespace JalbeRel.Infrastructure.Api;

public static class ApiTransport
{
    /// <summary>
    /// Sits between HttpClient and the sockets handler, so every request is checked and rewritten
    /// before any connection is chosen.
    /// </summary>
    private sealed class ApiOriginHandler : DelegatingHandler
    {
        private readonly Uri baseUri;
        private readonly string httpHost;

        public ApiOriginHandler(Uri baseUri, string httpHost, HttpMessageHandler inner) : base(inner)
        {
            this.baseUri = baseUri;
            this.httpHost = httpHost;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri;
            // The path test is a plain prefix match, so with base path /api/v1/ a request to
            // /api/v1/users passes and /api/v2/users fails; the query string is not checked here.
            if (uri is null || uri.Scheme != Uri.UriSchemeHttps || uri.Port != baseUri.Port ||
                uri.IdnHost != baseUri.IdnHost || !string.IsNullOrEmpty(uri.UserInfo) || !string.IsNullOrEmpty(uri.Fragment) ||
                !uri.AbsolutePath.StartsWith(baseUri.AbsolutePath, StringComparison.Ordinal))
            {
                throw new HttpRequestException("API requests must use the configured HTTPS IP and API path.");
            }
            // The URI host is an IP literal, so without this header the server would see the IP; a
            // non-default port is appended, so port 8443 gives "name:8443".
            request.Headers.Host = baseUri.IsDefaultPort ? httpHost : $"{httpHost}:{baseUri.Port}";
            request.Version = HttpVersion.Version11;
            request.VersionPolicy = HttpVersionPolicy.RequestVersionExact;
            return base.SendAsync(request, cancellationToken);
        }
    }

    public static HttpClient CreateClient(ApiOptions options)
    {
        var (baseUri, certificateDnsName) = ValidateOptions(options);
        var address = IPAddress.Parse(baseUri.IdnHost);
        // A null preference means automatic: compatibility TLS is used on Windows builds below
        // 10.0.22000 and nowhere else.
        var useCompatibilityTls = options.PreferCompatibilityTls ?? (OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000));
        // In compatibility mode the TLS target host and the certificate name are both the
        // compatibility name; otherwise the target host is the IP literal, and the name mismatch
        // this produces is tolerated by IsTrustedServerCertificate.
        var certificateNameToMatch = useCompatibilityTls ? options.CompatibilityCertificateDnsName : certificateDnsName;
        var targetHost = useCompatibilityTls ? certificateNameToMatch : address.ToString();
        var handler = new SocketsHttpHandler
        {
            AllowAutoRedirect = false, UseProxy = false, UseCookies = false, ConnectTimeout = TimeSpan.FromSeconds(10),
            ConnectCallback = async (context, cancellationToken) =>
            {
                // Any endpoint other than the configured IP and port is refused, whatever the
                // request URI resolved to.
                if (context.DnsEndPoint.Port != baseUri.Port || !IPAddress.TryParse(context.DnsEndPoint.Host, out var endpointAddress) || !address.Equals(endpointAddress))
                    throw new HttpRequestException("API transport only allows its configured IP endpoint.");
                var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                SslStream? tls = null;
                try
                {
                    await socket.ConnectAsync(new IPEndPoint(address, baseUri.Port), cancellationToken).ConfigureAwait(false);
                    // The NetworkStream owns the socket, so disposing the TLS stream also closes
                    // the socket; the catch disposes whichever outer object exists.
                    tls = new SslStream(new NetworkStream(socket, ownsSocket: true));
                    await tls.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
                    {
                        TargetHost = targetHost,
                        EnabledSslProtocols = SslProtocols.None,
                        RemoteCertificateValidationCallback = (_, certificate, chain, errors) =>
                            IsTrustedServerCertificate(certificate, chain, errors, certificateNameToMatch)
                    }, cancellationToken).ConfigureAwait(false);
                    return tls;
                }
                catch
                {
                    if (tls is not null) await tls.DisposeAsync().ConfigureAwait(false); else socket.Dispose();
                    throw;
                }
            }
        };
        // disposeHandler makes disposing the client also dispose the origin handler and, through
        // it, the sockets handler.
        return ConfigureClient(new HttpClient(new ApiOriginHandler(baseUri, options.HttpHost, handler), disposeHandler: true) { Timeout = TimeSpan.FromSeconds(15) }, baseUri, options.HttpHost);
    }

    /// <summary>
    /// Validates the options and sets defaults only; the client's own handler keeps whatever
    /// connection rules it already has.
    /// </summary>
    public static HttpClient ConfigureClient(HttpClient client, ApiOptions options) => ConfigureClient(client, ValidateOptions(options).baseUri, options.HttpHost);

    private static HttpClient ConfigureClient(HttpClient client, Uri baseUri, string httpHost)
    {
        client.BaseAddress = baseUri;
        client.DefaultRequestVersion = HttpVersion.Version11;
        client.DefaultVersionPolicy = HttpVersionPolicy.RequestVersionExact;
        client.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        client.DefaultRequestHeaders.Host = baseUri.IsDefaultPort ? httpHost : $"{httpHost}:{baseUri.Port}";
        return client;
    }

    private static (Uri baseUri, string certificateDnsName) ValidateOptions(ApiOptions options)
    {
        // The path must equal "/api/v1/" exactly, so "/api/v1" without the trailing slash is
        // rejected.
        if (!Uri.TryCreate(options.BaseUrl, UriKind.Absolute, out var baseUri) || baseUri.Scheme != Uri.UriSchemeHttps ||
            !IPAddress.TryParse(baseUri.Host, out _) || baseUri.AbsolutePath != "/api/v1/" ||
            !string.IsNullOrEmpty(baseUri.UserInfo) || !string.IsNullOrEmpty(baseUri.Query) || !string.IsNullOrEmpty(baseUri.Fragment))
            throw new InvalidOperationException("API baseUrl must be an HTTPS IP address ending in /api/v1/.");
        ValidateDnsName(options.CertificateDnsName, "certificateDnsName");
        ValidateDnsName(options.CompatibilityCertificateDnsName, "compatibilityCertificateDnsName");
        ValidateDnsName(options.HttpHost, "httpHost");
        return (baseUri, options.CertificateDnsName);
    }

    private static void ValidateDnsName(string dnsName, string setting)
    {
        // Rejects blanks, IP literals and names with a trailing dot, and accepts only what
        // Uri.CheckHostName classifies as Dns.
        if (string.IsNullOrWhiteSpace(dnsName) || Uri.CheckHostName(dnsName) != UriHostNameType.Dns ||
            IPAddress.TryParse(dnsName, out _) || dnsName.EndsWith('.'))
            throw new InvalidOperationException($"API {setting} must be a DNS name.");
    }

    public static bool IsTrustedServerCertificate(X509Certificate certificate, X509Chain? chain, SslPolicyErrors errors, string certificateDnsName)
    {
        // Only the name-mismatch bit is masked out, because the SAN match below takes its place;
        // any other policy error or chain status fails.
        if (certificate is not X509Certificate2 cert || chain is null ||
            (errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) != 0 ||
            chain.ChainStatus.Any(status => status.Status != X509ChainStatusFlags.NoError))
            return false;

        var now = DateTime.UtcNow;
        if (now < cert.NotBefore.ToUniversalTime() || now > cert.NotAfter.ToUniversalTime())
            return false;

        // Only a valid issuer chain can authorize a configured DNS Subject Alternative Name.
        var subjectAlternativeNames = cert.Extensions["2.5.29.17"];
        if (subjectAlternativeNames is null) return false;
        try
        {
            // The extension is a DER SEQUENCE of GeneralName entries; dNSName is context tag [2]
            // holding an IA5String, and other entries are skipped whole.
            var reader = new AsnReader(subjectAlternativeNames.RawData, AsnEncodingRules.DER);
            var sequence = reader.ReadSequence();
            var matched = false;
            var dnsName = new Asn1Tag(TagClass.ContextSpecific, 2);
            while (sequence.HasData)
            {
                if (sequence.PeekTag().HasSameClassAndValue(dnsName))
                {
                    var value = sequence.ReadCharacterString(UniversalTagNumber.IA5String, dnsName);
                    // Every entry is still read after a match, so malformed later entries fail the
                    // whole certificate; comparison is exact but case-insensitive, so a wildcard
                    // entry matches only its literal text.
                    matched |= string.Equals(value, certificateDnsName, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    sequence.ReadEncodedValue();
                }
            }
            // Bytes left after the outer sequence throw here and end in the catch below.
            reader.ThrowIfNotEmpty();
            return matched;
        }
        catch (AsnContentException)
        {
            return false;
        }
    }
}
