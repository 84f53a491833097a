using Jalronor.Sdk.Desktop.Lifetime;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>Starts reading the kubeconfig as the app starts, so the first screen finds it read.</summary>
internal sealed class KubeconfigReadAtStartup(Kubeconfig kubeconfig) : IDesktopStartupWork
{
    public Task RunAsync(CancellationToken cancellationToken) => kubeconfig.ReadAtStartupAsync(cancellationToken);
}
