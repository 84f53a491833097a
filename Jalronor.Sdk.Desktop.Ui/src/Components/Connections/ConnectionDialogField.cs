namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>One field of a connection dialog's general part, by the key its error is reported under.</summary>
public sealed record ConnectionDialogField
{
    /// <summary>The key the field's error is reported under. Required.</summary>
    public required string Key { get; init; }

    /// <summary>Moves the keyboard to the field; absent for a field that cannot take it.</summary>
    public Func<ValueTask>? Focus { get; init; }
}
