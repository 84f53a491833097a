/*
 * Writes PEM files holding a self-signed certificate and a private key into the test app's folder,
 * then asks the dispatcher to read them as a client identity. It checks that a matching key comes
 * back with the certificate. A key from another pair is refused whether it is plain or encrypted,
 * and a wrong password is refused before the pair is compared.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jalronor.Sdk.Desktop.Connections.Tls;
using ZenvoMex.Application.Files;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Tests;

public sealed class ClientCertificateTests
{
    [Fact]
    public async Task A_new_users_certificate_in_one_PEM_file_is_read_with_its_key_as_the_context_dialog_asks()
    {
        await using var app = new TheApplication();
        using var key = RSA.Create(2048);
        // The certificate is valid from a day ago to a day ahead, so reading now falls inside that
        // window.
        using var certificate = new CertificateRequest("CN=dev", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var file = Path.Combine(app.Folder, "client.pem");
        // Certificate and PKCS#8 key go in one file, with the key after the certificate.
        File.WriteAllText(file, certificate.ExportCertificatePem() + "\n" + key.ExportPkcs8PrivateKeyPem());

        var read = await app.Dispatcher.QueryAsync(new ReadClientCertificate
        {
            Identity = new ClientIdentity { Kind = ClientIdentityKind.Pem, CertificateFile = file },
        });

        Assert.Null(read.Refusal);
        // The certificate comes back as the same PEM text that was written.
        Assert.Equal(certificate.ExportCertificatePem(), read.Certificate?.Certificate);
        Assert.Contains("PRIVATE KEY", read.Certificate?.Key);
    }

    [Fact]
    public async Task A_key_of_another_certificate_is_refused_with_or_without_a_password()
    {
        await using var app = new TheApplication();
        using var key = RSA.Create(2048);
        using var other = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=dev", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var plain = Path.Combine(app.Folder, "plain.pem");
        // The key here comes from a second pair, so it can't match the certificate.
        File.WriteAllText(plain, certificate.ExportCertificatePem() + "\n" + other.ExportPkcs8PrivateKeyPem());
        var encrypted = Path.Combine(app.Folder, "encrypted.pem");
        // The encrypted copy uses AES-256-CBC with SHA-256 and 1000 iterations, so reading it
        // needs the password.
        File.WriteAllText(encrypted, certificate.ExportCertificatePem() + "\n" + other.ExportEncryptedPkcs8PrivateKeyPem("secret",
            new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000)));

        Task<ClientCertificateReading> ReadAsync(string file, string? password) => app.Dispatcher.QueryAsync(new ReadClientCertificate
        {
            Identity = new ClientIdentity { Kind = ClientIdentityKind.Pem, CertificateFile = file },
            Password = password,
        });

        Assert.Equal(TlsMaterialRefusal.IdentityKeyDoesNotMatch, (await ReadAsync(plain, null)).Refusal);
        // The right password decrypts the key, and the pair check then refuses it as before.
        Assert.Equal(TlsMaterialRefusal.IdentityKeyDoesNotMatch, (await ReadAsync(encrypted, "secret")).Refusal);
        // A wrong password gets its own refusal, so the decrypt step fails before any match is
        // tried.
        Assert.Equal(TlsMaterialRefusal.IdentityPasswordRefused, (await ReadAsync(encrypted, "wrong")).Refusal);
    }
}
