using System;

namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

/// <summary>
/// Desktop session state for opening the application's settings panel.
/// </summary>
/// <remarks>
/// The host shell, rather than the page or navigation bar that requests it,
/// owns the settings panel as it crosses navigation. Scoping this signal to the
/// desktop composition tree alongside the shell's own host signals keeps a single
/// settings panel open no matter how many components raise the request.
/// </remarks>
public sealed class SettingsOpening
{
    /// <summary>
    /// Occurs after the requested presentation of the settings panel changes.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// Gets whether the settings panel is requested to be presented.
    /// </summary>
    public bool IsOpen { get; private set; }

    /// <summary>
    /// Requests that the settings panel is presented.
    /// </summary>
    public void Open()
    {
        // Repeated requests return early, so Changed fires only on a real transition however many
        // components ask.
        if (IsOpen)
        {
            return;
        }

        IsOpen = true;
        Changed?.Invoke();
    }

    /// <summary>
    /// Clears the request for the settings panel to be presented.
    /// </summary>
    public void Close()
    {
        // Closing an already closed panel raises no Changed event.
        if (!IsOpen)
        {
            return;
        }

        IsOpen = false;
        Changed?.Invoke();
    }
}
