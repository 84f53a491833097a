using Jalronor.Sdk.Desktop;

namespace ZenvoMex.Contracts.Clusters;

/// <summary>
/// The background listing of a kubeconfig's contexts, for an add-context dialog. A listing that could not
/// be read is distinguishable from the empty result it would otherwise have to masquerade as.
/// </summary>
[DesktopData]
public sealed partial record NewContextChoicesReading
{
    /// <summary>
    /// Choices holds a read listing and Refusal a failed one. Neither property is required.
    /// </summary>
    public NewContextChoices? Choices { get; init; }
    public ContextRefusal? Refusal { get; init; }
}
