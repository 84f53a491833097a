using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalronor.Sdk.Desktop.About;

/// <summary>A line the app adds to its About dialog.</summary>
public sealed record AboutFact
{
    public required string Label { get; init; }

    public required string Value { get; init; }
}

/// <summary>The notice of a third-party work the app ships.</summary>
public sealed record ThirdPartyNotice
{
    public required string Name { get; init; }

    public required string Version { get; init; }

    /// <summary>The licence's SPDX name.</summary>
    public required string License { get; init; }

    /// <summary>Where the licence's text is.</summary>
    public required Uri LicenseAddress { get; init; }

    /// <summary>The packages the work comes in.</summary>
    public IReadOnlyList<string> Packages { get; init; } = [];
}

/// <summary>The notices of the third-party works the desktop itself ships.</summary>
public static class SdkThirdPartyNotices
{
    public static IReadOnlyList<ThirdPartyNotice> All { get; } =
    [
        new ThirdPartyNotice
        {
            Name = "Velopack",
            Version = "1.2.161",
            License = "MIT",
            LicenseAddress = new Uri("https://github.com/velopack/velopack/blob/develop/LICENSE"),
            Packages = ["Velopack"],
        },
    ];
}

/// <summary>What is known of the build that runs: its version and commit, and the runtime and system under it.</summary>
public sealed record RunningBuild
{
    public required string Version { get; init; }

    /// <summary>The commit the build was made from, when its version says.</summary>
    public string? Commit { get; init; }

    public required string DotNet { get; init; }

    public required string System { get; init; }

    public required string Architecture { get; init; }

    /// <summary>The build of the app's entry assembly, in this process.</summary>
    public static RunningBuild OfThisProcess()
    {
        var assembly = Assembly.GetEntryAssembly() ?? typeof(RunningBuild).Assembly;
        var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? assembly.GetName().Version?.ToString()
            ?? "0.0.0";
        var plus = informational.IndexOf('+', StringComparison.Ordinal);
        return new RunningBuild
        {
            Version = plus < 0 ? informational : informational[..plus],
            Commit = plus < 0 || plus == informational.Length - 1 ? null : informational[(plus + 1)..],
            DotNet = RuntimeInformation.FrameworkDescription,
            System = RuntimeInformation.OSDescription,
            Architecture = RuntimeInformation.ProcessArchitecture.ToString(),
        };
    }
}
