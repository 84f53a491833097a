using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jalronor.Sdk.Desktop.Connections.Tls;
using ZenvoMex.Application.Files;

namespace ZenvoMex.Application.Tests;

public sealed class ClientCertificateTests
{
    [Fact]
    public async Task A_new_users_certificate_in_one_PEM_file_is_read_with_its_key_as_the_context_dialog_asks()
    {
        await using var app = new TheApplication();
        using var key = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=dev", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var file = Path.Combine(app.Folder, "client.pem");
        File.WriteAllText(file, certificate.ExportCertificatePem() + "\n" + key.ExportPkcs8PrivateKeyPem());

        var read = await app.Dispatcher.QueryAsync(new ReadClientCertificate
        {
            Identity = new ClientIdentity { Kind = ClientIdentityKind.Pem, CertificateFile = file },
        });

        Assert.Null(read.Refusal);
        Assert.Equal(certificate.ExportCertificatePem(), read.Certificate?.Certificate);
        Assert.Contains("PRIVATE KEY", read.Certificate?.Key);
    }
}
