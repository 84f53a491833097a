using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

public sealed partial class TextField
{
    /// <summary>Attributes written onto the input, such as a <c>data-field</c> a test finds it by.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    private Task TypeAsync(ChangeEventArgs change)
    {
        // Value is updated locally before the callback, so the field keeps the typed text even
        // when the parent does not bind it back.
        Value = change.Value as string ?? string.Empty;
        return ValueChanged.InvokeAsync(Value);
    }
}
