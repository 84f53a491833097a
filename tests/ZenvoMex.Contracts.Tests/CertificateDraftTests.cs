/*
 * Checks that a client certificate draft's ToString shows the certificate's length but never the
 * key, both on its own and inside a ContextDraft.
 */
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Contracts.Tests;

public sealed class CertificateDraftTests
{
    [Fact]
    public void A_client_certificate_draft_never_prints_its_key()
    {
        var draft = new ClientCertificateDraft { Certificate = "-----BEGIN CERTIFICATE-----", Key = "secret-key-text" };

        // The certificate text has 27 characters, and only that count is printed; the key is
        // masked.
        Assert.Equal("ClientCertificateDraft { Certificate = 27 characters, Key = *** }", draft.ToString());
        Assert.DoesNotContain("secret-key-text", new ContextDraft { Name = "a", Cluster = "c", User = "u", File = "f", ClientCertificate = draft }.ToString());
    }
}
