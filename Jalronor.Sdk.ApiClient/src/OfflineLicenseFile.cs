using System.Resources;
using Jalronor.Sdk.Desktop.Files;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The on-disk form of an offline <see cref="LicenseEnvelope"/>, and the
/// <see cref="FileKind"/> a file association claims.</summary>
public static class OfflineLicenseFile
{
    /// <summary>The size bound of an offline license file.</summary>
    public const int MaxBytes = 16384;

    /// <summary>The <c>.jalronor-license</c> association, its name taken from the resources,
    /// "Jalronor license" when none is found.</summary>
    public static FileKind Kind => new(
        Text.GetString("OfflineLicenseFile_KindName") ?? "Jalronor license", [".jalronor-license"]);

    /// <summary>
    /// The manager looks up the embedded resources by this base name. If it is renamed, lookups
    /// return null, and the fallback name is used.
    /// </summary>
    private static readonly ResourceManager Text =
        new("Jalronor.Sdk.ApiClient.Resources.ProductAccess.OfflineLicenseFile", typeof(OfflineLicenseFile).Assembly);
}
