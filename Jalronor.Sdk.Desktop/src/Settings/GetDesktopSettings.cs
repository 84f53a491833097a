using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>Reads the desktop settings from the settings file and puts them in force.</summary>
public sealed record GetDesktopSettings : IQuery<DesktopSettings>;

/// <summary>Keeps <see cref="Settings"/> in the settings file and puts them in force.</summary>
public sealed record SaveDesktopSettings(DesktopSettings Settings) : ICommand;

internal sealed class GetDesktopSettingsHandler(DesktopSettingsFile file, DesktopSettingsState state)
    : IQueryHandler<GetDesktopSettings, DesktopSettings>
{
    public async Task<DesktopSettings> HandleAsync(GetDesktopSettings query, CancellationToken cancellationToken)
    {
        var settings = await file.ReadAsync(DesktopSettingsState.Key, DesktopJsonContext.Default.DesktopSettings, cancellationToken)
            .ConfigureAwait(false) ?? DesktopSettings.Default;
        state.Set(settings);
        return settings;
    }
}

internal sealed class SaveDesktopSettingsHandler(DesktopSettingsFile file, DesktopSettingsState state)
    : ICommandHandler<SaveDesktopSettings>
{
    public async Task HandleAsync(SaveDesktopSettings command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command?.Settings, nameof(command));
        await file.WriteAsync(DesktopSettingsState.Key, command.Settings, DesktopJsonContext.Default.DesktopSettings, cancellationToken)
            .ConfigureAwait(false);
        state.Set(command.Settings);
    }
}
