namespace Jalronor.Sdk.Desktop.Machine;

/// <summary>The id of this machine, the same on every run: lowercase hex of 32 bytes.</summary>
public interface IMachineIdentity
{
    Task<string> MachineAsync(CancellationToken cancellationToken);
}
