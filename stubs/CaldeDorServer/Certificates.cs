// Stands in for the CaldeDor transfer server: makes and keeps the HTTPS certificate of the local server.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CaldeDorServer
{
    /// <summary>
    /// On the first start a CA and a "localhost" server certificate signed by it are written to the
    /// data folder (ca.crt, localhost.crt, localhost.key, all PEM); later starts reuse them, so a CA
    /// that was trusted once stays trusted.
    /// </summary>
    public static class Certificates
    {
        public const string CaFile = "ca.crt";
        public const string CertFile = "localhost.crt";
        public const string KeyFile = "localhost.key";

        public static X509Certificate2 LoadOrCreate(string dataDir)
        {
            string caPath = Path.Combine(dataDir, CaFile);
            string certPath = Path.Combine(dataDir, CertFile);
            string keyPath = Path.Combine(dataDir, KeyFile);

            if (File.Exists(caPath) && File.Exists(certPath) && File.Exists(keyPath))
            {
                X509Certificate2 existing = X509Certificate2.CreateFromPemFile(certPath, keyPath);
                if (existing.NotAfter > DateTime.Now.AddDays(1))
                {
                    return existing;
                }
            }

            DateTimeOffset notBefore = DateTimeOffset.UtcNow.AddDays(-1);

            using RSA caKey = RSA.Create(2048);
            // Each CA has a name of its own: Mono looks up a trusted issuer by name alone, and the
            // user's store may hold the CAs of other data folders.
            var caRequest = new CertificateRequest("CN=CaldeDor Test CA " + Guid.NewGuid().ToString("N").Substring(0, 8) + ", O=CaldeDor", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 0, true));
            caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
            using X509Certificate2 ca = caRequest.CreateSelfSigned(notBefore, notBefore.AddYears(10));

            using RSA leafKey = RSA.Create(2048);
            var leafRequest = new CertificateRequest("CN=localhost", leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            leafRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            leafRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            leafRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            leafRequest.CertificateExtensions.Add(san.Build());
            leafRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(leafRequest.PublicKey, false));
            leafRequest.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            byte[] serial = RandomNumberGenerator.GetBytes(16);
            serial[0] &= 0x7F;
            using X509Certificate2 leaf = leafRequest.Create(ca, notBefore, notBefore.AddYears(5), serial);

            File.WriteAllText(caPath, ca.ExportCertificatePem() + "\n");
            File.WriteAllText(certPath, leaf.ExportCertificatePem() + "\n");
            File.WriteAllText(keyPath, leafKey.ExportPkcs8PrivateKeyPem() + "\n");
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(keyPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }

            return X509Certificate2.CreateFromPemFile(certPath, keyPath);
        }
    }
}
