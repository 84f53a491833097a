namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Why a file of TLS material gave nothing to use.</summary>
public enum TlsMaterialRefusal
{
    /// <summary>There is no file at the path.</summary>
    FileMissing,

    /// <summary>The file could not be read.</summary>
    FileUnreadable,

    /// <summary>The file holds no certificate.</summary>
    NoCertificate,

    /// <summary>The file's text is not the material it should be.</summary>
    Unreadable,

    /// <summary>The key is not the key of the certificate.</summary>
    IdentityKeyDoesNotMatch,

    /// <summary>A password was given for a key that is not encrypted.</summary>
    IdentityKeyNotEncrypted,

    /// <summary>The password does not open the key.</summary>
    IdentityPasswordRefused,
}
