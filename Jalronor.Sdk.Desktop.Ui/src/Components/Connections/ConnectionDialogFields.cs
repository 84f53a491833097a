using Jalronor.Sdk.Desktop.Connections.Tls;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>The keys the fields of a connection dialog's own parts are reported and changed under.</summary>
public static class ConnectionDialogFields
{
    /// <summary>The key of the connection's name.</summary>
    internal const string Name = "name";

    /// <summary>The key of a field of the TLS part.</summary>
    public static string Of(TlsField field) => field switch
    {
        TlsField.Authority => "authority",
        TlsField.ClientCertificate => "client-certificate",
        _ => throw new ArgumentOutOfRangeException(nameof(field), field, "The field is not one of the TLS part."),
    };
}
