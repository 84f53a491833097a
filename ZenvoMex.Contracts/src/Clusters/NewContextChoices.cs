// Kubeconfig admission, read side — the background listing a clusters view binds an add-context
// dialog to, and an explicitly-failed reread. They are deliberately not one struct: an absent listing and
// a chosen path that could not be read are different facts, and a dialog or console renders them differently.
using Jalronor.Sdk.Desktop;

namespace ZenvoMex.Contracts.Clusters;

/// <summary>Every context a kubeconfig offers and every name an admission decision could be made on.</summary>
[DesktopData]
public sealed partial record NewContextChoices
{
    /// <summary>
    /// Contexts is what the dialog offers. Clusters, Users and Files hold the other names an
    /// admission decision could rest on.
    /// </summary>
    public required IReadOnlyList<string> Contexts { get; init; }
    public required IReadOnlyList<string> Clusters { get; init; }
    public required IReadOnlyList<string> Users { get; init; }
    public required IReadOnlyList<string> Files { get; init; }
}
