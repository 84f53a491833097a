using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Feedback;

/// <summary>
/// Copies a text to the shared desktop clipboard and reports the outcome as a window notification.
/// </summary>
public sealed class WindowCopying
{
    private readonly Clipboard _clipboard;
    private readonly WindowNotificationCentre _notifications;
    private readonly IStringLocalizer<WindowCopying> _text;

    public WindowCopying(
        Clipboard clipboard,
        WindowNotificationCentre notifications,
        IStringLocalizer<WindowCopying> text)
    {
        ArgumentNullException.ThrowIfNull(clipboard);
        ArgumentNullException.ThrowIfNull(notifications);
        ArgumentNullException.ThrowIfNull(text);

        _clipboard = clipboard;
        _notifications = notifications;
        _text = text;
    }

    /// <summary>
    /// Copies <paramref name="text"/>, naming <paramref name="what"/> in the notification - a success entry on
    /// success, an error entry on failure.
    /// </summary>
    public async Task CopyAsync(string text, string what, CancellationToken cancellationToken)
    {
        // An empty text is allowed and copied as is; only a missing text is rejected. The name in
        // the notification, though, must have visible content.
        ArgumentNullException.ThrowIfNull(text);
        ArgumentException.ThrowIfNullOrWhiteSpace(what);

        // A failed write is reported through the returned flag and shown as an error entry; it is
        // not thrown. A cancellation still propagates out of the await before anything is shown.
        var copied = await _clipboard.WriteAsync(text, cancellationToken);
        // An empty key is used for every copy notification.
        _notifications.Show(new()
        {
            Key = "",
            Kind = copied ? NotificationKind.Success : NotificationKind.Error,
            Title = copied ? _text["WindowCopying_Copied", what] : _text["WindowCopying_Failed", what],
        });
    }

    /// <summary>
    /// Copies <paramref name="text"/> that holds secrets, like <see cref="CopyAsync"/>; the success entry is a warning
    /// that says the clipboard now holds them readable.
    /// </summary>
    public async Task CopySecretAsync(string text, string what, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentException.ThrowIfNullOrWhiteSpace(what);

        var copied = await _clipboard.WriteAsync(text, cancellationToken);
        _notifications.Show(new()
        {
            Key = "",
            Kind = copied ? NotificationKind.Warning : NotificationKind.Error,
            Title = copied ? _text["WindowCopying_Copied", what] : _text["WindowCopying_Failed", what],
            Text = copied ? _text["WindowCopying_Secret"] : null,
        });
    }
}
