/*
 * Holds settable API connection values: a base address, an HTTP host name, two certificate DNS
 * names, and a TLS preference that stays null unless set.
 */
namespace JalbeRel.Infrastructure.Configuration;

public sealed class ApiOptions
{
    public string BaseUrl { get; set; } = "https://203.0.113.10/api/v1/";
    public string HttpHost { get; set; } = "api.tunnel-service.example";
    public bool? PreferCompatibilityTls { get; set; }

    public string CertificateDnsName { get; set; } = "api.tunnel-service.example";

    public string CompatibilityCertificateDnsName { get; set; } = "connect.203-0-113-10.sslip.io";
}
