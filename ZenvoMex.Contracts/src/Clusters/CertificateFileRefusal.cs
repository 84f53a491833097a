namespace ZenvoMex.Contracts.Clusters;

/// <summary>Why a PEM file the user picked gave no text.</summary>
public enum CertificateFileRefusal
{
    /// <summary>No path, or nothing at it.</summary>
    Missing,

    /// <summary>The path names a directory, not a file.</summary>
    NotAFile,

    /// <summary>Far larger than any certificate.</summary>
    Oversized,

    /// <summary>The file could not be read.</summary>
    Unreadable,

    /// <summary>The text holds no certificate.</summary>
    NotCertificates,
}
