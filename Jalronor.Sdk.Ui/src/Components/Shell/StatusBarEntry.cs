using System.Diagnostics;
using Microsoft.AspNetCore.Components;


namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
///     One entry of the <see cref="StatusBar"/>.
/// </summary>
/// <remarks>
///     <para>An entry is cut off (with an <c>"…"</c>) if its <see cref="Text"/> is too long. That is done by CSS alone, with
///     no script measuring anything, so it is the only thing the bar can do about an entry that does not fit in the
///     space left, and the full text is always given as the <c>title</c> of the entry, ready to be seen by resting on it.</para>
/// </remarks>
public sealed record StatusBarEntry
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly EventCallback _onClick;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly RenderFragment<EventCallback>? _popup;


    /// <summary>
    ///     Identifies the entry.
    /// </summary>
    /// <remarks>
    ///     It has to be unique inside the bar, since that is what Blazor uses to re-render the entries that
    ///     changed and not the ones that did not.
    /// </remarks>
    [EditorRequired]
    public required string Key { get; init; }


    /// <summary>
    ///     What the entry will show, already localized. Cut off with an <c>"…"</c> if it is too long;
    ///     the full text is then given as the <c>title</c> of the entry, ready to be seen by resting on it.
    /// </summary>
    [EditorRequired]
    public required string Text { get; init; }


    /// <summary>
    ///     What happens when the entry is clicked. May be <see cref="EventCallback.Factory"/>-created, or
    ///     <c>new EventCallback() { Delegate = … }</c>, or merely a method group, whichever; Blazor only cares
    ///     that it has a delegate, not how it was made.
    /// </summary>
    /// <remarks>
    ///     Mutually exclusive, per entry, with <see cref="Popup"/>.
    /// </remarks>
    public EventCallback OnClick
    {
        get => _onClick;
        init
        {
            // Whichever of the two is set second throws, because init accessors run in the order
            // the initializer lists them. A callback with no delegate, such as the default, never
            // counts, so it can sit beside a popup.
            if (value.HasDelegate && _popup != null)
                throw Both(Key);

            _onClick = value;
        }
    }


    /// <summary>
    ///     What is opened, above the entry, when the entry is clicked. Mutually exclusive, per entry, with <see cref="OnClick"/>.
    /// </summary>
    public RenderFragment<EventCallback>? Popup
    {
        get => _popup;
        init
        {
            // The same check, seen from the other side. A with-expression copies the fields first,
            // so giving a popup to a copy of an entry that acts also throws.
            if (value != null && _onClick.HasDelegate)
                throw Both(Key);

            _popup = value;
        }
    }


    /// <summary>
    /// The message shows the key only if Key was set before the clashing member in the initializer.
    /// Otherwise it is still null at this point.
    /// </summary>
    static InvalidOperationException Both(string key)
        => new($"An entry of the status bar either acts or opens a popup, " +
               $"and the entry '{key}' was given both {nameof(OnClick)} and {nameof(Popup)}.");
}
