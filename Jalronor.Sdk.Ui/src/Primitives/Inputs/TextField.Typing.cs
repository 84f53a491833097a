using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

public sealed partial class TextField
{
    /// <summary>Attributes written onto the input, such as a <c>data-field</c> a test finds it by.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    // Value is bound to what is typed before this runs, so the field keeps the typed text even
    // when the parent does not bind it back, and a render that lags behind fast typing does not
    // write an older text back into the field.
    private Task TypedAsync() => ValueChanged.InvokeAsync(Value);
}
