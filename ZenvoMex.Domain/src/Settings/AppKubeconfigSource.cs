namespace ZenvoMex.Domain.Settings;

/// <summary>
/// Where the app discovers its kubeconfig.
/// </summary>
public enum AppKubeconfigSource
{
    /// <summary>Merged <c>KUBECONFIG</c> environment discovery — the default.</summary>
    Environment,

    /// <summary>Kubeconfig files on a search path.</summary>
    Files,
}
