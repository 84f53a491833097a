namespace ZenvoMex.Ui.Components.Settings;

// One kubeconfig entry: its path and whether the file is missing.
internal sealed record KubeconfigFile(string Path, bool Missing);
