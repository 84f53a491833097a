namespace ZenvoMex.Ui.Components.Clusters;

/// <summary>The codes a cluster's own refusals carry (<c>ConnectionRefusal.Code</c>), by name.</summary>
public enum RefusalCode
{
    UnknownContext,
    IncompleteContext,
    CredentialPluginFailed,
    UnreadableKubeconfig,
    AzureSignInNeeded,
    AzureSignInFailed,
}
