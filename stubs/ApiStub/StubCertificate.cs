// Stand-in for the backend's public TLS certificate: a self-signed certificate with SAN DNS
// api.tunnel-service.example, kept in the current user's My store and trusted through the
// current user's Root store, so the client's unchanged certificate checks accept it.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace JalbeRel.Stubs.Api;

public static class StubCertificate
{
    public const string DnsName = "api.tunnel-service.example";
    private const string SubjectName = "CN=" + DnsName + ", O=JalbeRel API stub";

    /// <summary>
    /// Reuses the stub certificate from an earlier run while it has a day left, else creates one;
    /// either way its public part is made sure to be in the trusted roots.
    /// </summary>
    public static X509Certificate2 LoadOrCreateTrusted()
    {
        using var personal = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        personal.Open(OpenFlags.ReadWrite);
        var certificate = personal.Certificates
            .Find(X509FindType.FindBySubjectDistinguishedName, SubjectName, validOnly: false)
            .FirstOrDefault(candidate => candidate.HasPrivateKey && candidate.NotAfter > DateTime.Now.AddDays(1));
        if (certificate is null)
        {
            certificate = Create();
            personal.Add(certificate);
        }

        using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        roots.Open(OpenFlags.ReadWrite);
        if (!roots.Certificates.Contains(certificate))
        {
            roots.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        }

        return certificate;
    }

    private static X509Certificate2 Create()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest(SubjectName, key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName(DnsName);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyCertSign, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        // The key of CreateSelfSigned is ephemeral; a PKCS#12 round trip gives one the store can keep.
        return X509CertificateLoader.LoadPkcs12(
            created.Export(X509ContentType.Pkcs12), null,
            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
    }
}
