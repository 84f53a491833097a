using ZenvoMex.Contracts.Clusters;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Clusters;

/// <summary>The reasons a context can refuse, as text.</summary>
public sealed class ClusterRefusalTexts(IStringLocalizer<ClusterRefusalTexts> text)
{
    /// <summary>
    /// Keys resolve against resources for this type; a missing key yields the key name back, as the
    /// localizer does.
    /// </summary>
    private IStringLocalizer<ClusterRefusalTexts> Text { get; } = text;

    /// <summary>Why one context is not there, said where the card omitted it.</summary>
    public string Title(string context) => Text["ClusterRefusalTexts_Title", context];

    /// <summary>The reason a hub card goes without, for the codes that have one of their own beside the generic line, and
    /// nothing for those that do not. One function so the hub card and the cluster page agree on a reason neither recovers.</summary>
    public string? Other(string code) =>
        KeyOf(code) is { } key ? Text[key] : null;

    /// <summary>The resource the reason is a sentence of, read off the code itself, which is stable where the localized
    /// text is not.</summary>
    public static string? KeyOf(string code) => code switch
    {
        nameof(RefusalCode.UnknownContext) => "ClusterRefusalTexts_UnknownContext",
        nameof(RefusalCode.IncompleteContext) => "ClusterRefusalTexts_IncompleteContext",
        nameof(RefusalCode.CredentialPluginFailed) => "ClusterRefusalTexts_CredentialPluginFailed",
        nameof(RefusalCode.UnreadableKubeconfig) => "ClusterRefusalTexts_UnreadableKubeconfig",
        nameof(RefusalCode.AzureSignInNeeded) => "ClusterRefusalTexts_AzureSignInNeeded",
        nameof(RefusalCode.AzureSignInFailed) => "ClusterRefusalTexts_AzureSignInFailed",
        _ => null,
    };
}
