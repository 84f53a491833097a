using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>
/// The questions that may be skipped, and the user's "do not ask again" answers, kept in the
/// settings file.
/// </summary>
public sealed class DesktopConfirmations
{
    internal const string Key = "confirmations";

    readonly DesktopSettingsFile _file;
    readonly Lock _lock = new();
    Dictionary<string, bool>? _asked;

    internal DesktopConfirmations(IReadOnlyList<SkippableConfirmation> skippable, DesktopSettingsFile file)
    {
        Skippable = skippable;
        _file = file;
    }

    /// <summary>The questions the user may choose not to be asked, in the order they were registered.</summary>
    public IReadOnlyList<SkippableConfirmation> Skippable { get; }

    /// <summary>Whether the question is to be asked: always, unless the user skipped a skippable one.</summary>
    public bool ShouldAsk(DesktopConfirmation confirmation) =>
        SkippableOf(confirmation) is not { } skippable || Asked().GetValueOrDefault(skippable.Setting, true);

    /// <summary>Whether the user may choose not to be asked again.</summary>
    public bool CanSkip(DesktopConfirmation confirmation) => SkippableOf(confirmation) is not null;

    /// <summary>Keeps that the user does not want to be asked again.</summary>
    public Task SkipAsync(DesktopConfirmation confirmation, CancellationToken cancellationToken) =>
        SetAskedAsync(confirmation, false, cancellationToken);

    /// <summary>Keeps whether the user wants to be asked.</summary>
    public async Task SetAskedAsync(DesktopConfirmation confirmation, bool asked, CancellationToken cancellationToken)
    {
        var skippable = SkippableOf(confirmation)
            ?? throw new InvalidOperationException($"The confirmation '{confirmation.Key}' cannot be skipped.");
        var changed = new Dictionary<string, bool>(Asked(), StringComparer.Ordinal) { [skippable.Setting] = asked };
        await _file.WriteAsync(Key, changed, DesktopJsonContext.Default.DictionaryStringBoolean, cancellationToken).ConfigureAwait(false);
        lock (_lock)
            _asked = changed;
    }

    SkippableConfirmation? SkippableOf(DesktopConfirmation confirmation)
    {
        ArgumentNullException.ThrowIfNull(confirmation);
        return confirmation.Skipping == DesktopConfirmationSkipping.Skippable
            ? Skippable.FirstOrDefault(skippable => skippable.Confirmation.Key == confirmation.Key)
            : null;
    }

    Dictionary<string, bool> Asked()
    {
        lock (_lock)
        {
            if (_asked is { } asked)
                return asked;
        }
        var read = _file.Read(Key, DesktopJsonContext.Default.DictionaryStringBoolean) ?? new Dictionary<string, bool>();
        lock (_lock)
            return _asked ??= read;
    }
}
