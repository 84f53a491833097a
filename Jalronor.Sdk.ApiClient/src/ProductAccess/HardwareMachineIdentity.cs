using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Jalronor.Sdk.Desktop.Machine;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>
/// The machine's id, read from what the system keeps to tell the machine apart (the machine GUID on
/// Windows, the platform UUID on macOS, the machine-id on Linux; the machine's name when none is
/// found), hashed with SHA-256 and written as 64 lowercase hexadecimal digits.
/// </summary>
/// <remarks>The same machine gives the same id on every run; the system's own value never leaves it.</remarks>
public sealed partial class HardwareMachineIdentity : IMachineIdentity
{
    private readonly Lazy<string> _machine = new(static () =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("machine:" + SystemId()))));

    /// <inheritdoc />
    public Task<string> MachineAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(_machine.Value);
    }

    private static string SystemId()
    {
        string? found = null;
        try
        {
            if (OperatingSystem.IsWindows())
                found = Microsoft.Win32.Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string;
            else if (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst())
                found = PlatformUuid();
            else
                found = new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }
                    .Where(File.Exists).Select(path => File.ReadAllText(path).Trim())
                    .FirstOrDefault(text => text.Length > 0);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.ComponentModel.Win32Exception
                                       or System.Security.SecurityException)
        {
            // Nothing readable: the machine's name stands in below.
        }

        return string.IsNullOrWhiteSpace(found) ? Environment.MachineName : found.Trim();
    }

    /// <summary>The IOPlatformUUID the I/O registry reports.</summary>
    private static string? PlatformUuid()
    {
        using var ioreg = Process.Start(new ProcessStartInfo("ioreg", "-rd1 -c IOPlatformExpertDevice")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        });
        if (ioreg is null)
            return null;
        var output = ioreg.StandardOutput.ReadToEnd();
        ioreg.WaitForExit();
        return PlatformUuidLine().Match(output) is { Success: true } match ? match.Groups[1].Value : null;
    }

    [GeneratedRegex("\"IOPlatformUUID\"\\s*=\\s*\"([^\"]+)\"")]
    private static partial Regex PlatformUuidLine();
}
