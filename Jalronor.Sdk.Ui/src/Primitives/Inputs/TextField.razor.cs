using System.Linq;
using System.Threading.Tasks;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>Une Ligne De Saisie, étiquetée — un seul cadre rond, le champ et l'erreur sertis dedans.</summary>
public sealed partial class TextField : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The script module's path, imported on first use by ModuleAsync; DisposeAsync releases it
    /// only if that import happened.
    /// </summary>
    private const string TheModule = "./_content/Jalronor.Sdk.Ui/Primitives/Inputs/TextField.razor.js";

    // L'ID interne, calculé une seule fois, dans le code — l'assigner dans le balisage ferait deux écritures d'état différentes d'une même pensée.
    private readonly string _ownId = $"text-field-{System.Guid.NewGuid():N}";

    private ElementReference _input;
    private ElementReference _box;
    private ElementReference _tooltip;
    private ValidationTooltip? _validation;
    private IJSObjectReference? _module;
    /// <summary>
    /// These three mirror what the script was last told, so OnAfterRenderAsync calls it only when a
    /// parameter actually changes; both start false, which means nothing is sent while the feature
    /// stays off.
    /// </summary>
    private bool _selectingOnFocus;
    private bool _lettingOnlyDigitsIn;
    private bool _revealed;

    /// <summary>The value the field holds. Two-way bindable — supply a value and a `ValueChanged` together.</summary>
    [Parameter] public string? Value { get; set; }

    /// <summary>Called when the value changes.</summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    /// <summary>The text that names the field — what you read to know what belongs in it. Required.</summary>
    [Parameter, EditorRequired] public required string? Label { get; set; }

    /// <summary>The id of the input itself. A field picks one on its own when you don't give any — what matters is that your own id ties the label.</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>A short hint printed inside the field while it is empty.</summary>
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>The hint, below the field — a reminder of how to go about it.</summary>
    [Parameter] public string? Hint { get; set; }

    /// <summary>The explanation of the error, shown in a tooltip hung on the field. A read-only field shows none.</summary>
    [Parameter] public string? Error { get; set; }

    /// <summary>The field takes no more typing, and no focus either.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>The value can be read but not edited. A disabled field does not count as read-only.</summary>
    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>What the field takes — text, an e-mail address, a password or a number.</summary>
    [Parameter] public TextFieldType Type { get; set; }

    /// <summary>Makes the field a text area of this many lines.</summary>
    [Parameter] public int? Rows { get; set; }

    /// <summary>The content is set in a monospace face.</summary>
    [Parameter] public bool Monospace { get; set; }

    /// <summary>The field stands alone in a table cell — its geometry is adjusted, and the error's tooltip hangs below unless <c>ValidationPlacement</c> says otherwise.</summary>
    [Parameter] public bool Cell { get; set; }

    /// <summary>Where the error's tooltip hangs. Unset, it hangs below in a cell and above elsewhere.</summary>
    [Parameter] public ValidationPlacement? ValidationPlacement { get; set; }

    /// <summary>Tells the browser which value to offer when the field suggests from what has been typed before — `email`, `username`, `current-password`, a postal code.</summary>
    [Parameter] public string? Autocomplete { get; set; }

    /// <summary>Whether the browser checks the spelling of what is typed. On by default.</summary>
    [Parameter] public bool Spellcheck { get; set; } = true;

    /// <summary>Takes focus when the field first renders.</summary>
    [Parameter] public bool Autofocus { get; set; }

    /// <summary>Selects the whole text whenever the field takes focus, so what is typed in replaces it.</summary>
    [Parameter] public bool SelectsOnFocus { get; set; }

    /// <summary>The icon of a button set inside the frame.</summary>
    [Parameter] public string? InlineIcon { get; set; }

    /// <summary>What names the inline button — THE TOOLTIP'S TEXT, AND ITS ACCESSIBLE NAME: the icon says it to a glance, the name says it to the screen reader.</summary>
    [Parameter] public string? InlineLabel { get; set; }

    /// <summary>Why <c>OnInline</c> won't run right now — the tooltip's detail and the button's description. Disables the button while it is set.</summary>
    [Parameter] public string? InlineUnavailable { get; set; }

    /// <summary>Called when the inline button is pressed.</summary>
    [Parameter] public EventCallback OnInline { get; set; }

    /// <summary>Called on every key pressed in the field.</summary>
    [Parameter] public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

    /// <summary>
    /// Disabled wins over ReadOnly: a field that is both counts as disabled only, so it gets no
    /// read-only styling and still hides its error.
    /// </summary>
    private bool IsReadOnly => ReadOnly && !Disabled;

    /// <summary>The spellcheck attribute — written only when spell checking is turned off.</summary>
    private string? SpellcheckAttribute => Spellcheck ? null : "false";

    [Inject] private IStringLocalizer<TextField> Text { get; set; } = default!;
    [Inject] private IJSRuntime Script { get; set; } = default!;

    /// <summary>
    /// The error and hint ids derive from this, so a given Id "name" yields "name-error" and
    /// "name-hint" for aria-describedby.
    /// </summary>
    private string InputId => Id ?? _ownId;
    private string ErrorId => InputId + "-error";
    private string HintId => InputId + "-hint";

    /// <summary>
    /// Created on the first invalid render only; once it exists it keeps being told, so a cleared
    /// error can take its tooltip down.
    /// </summary>
    private ValidationTooltip Validation => _validation ??= new(Script);
    private bool ValidationBelow => ValidationPlacement switch
    {
        Inputs.ValidationPlacement.Above => false,
        Inputs.ValidationPlacement.Below => true,
        _ => Cell
    };

    /// <summary>
    /// A read-only field never reports an error, even when Error is set.
    /// </summary>
    private bool IsInvalid => !IsReadOnly && !string.IsNullOrEmpty(Error);
    private bool DisabledLike => Disabled || IsReadOnly;

    /// <summary>The kind of input — a password is shown as plain text while <c>_revealed</c> holds, the same field with the bullets off.</summary>
    private string InputType => Type switch
    {
        TextFieldType.Email => "email",
        TextFieldType.Password when !_revealed => "password",
        _ => "text"
    };

    /// <summary>
    /// Error first, then hint: with both, "name-error name-hint"; with neither, null so the
    /// attribute is left out rather than written empty.
    /// </summary>
    private string? DescribedBy => string.Join(' ', new[] { IsInvalid ? ErrorId : null, Hint is null ? null : HintId }.OfType<string>()) is { Length: > 0 } ids ? ids : null;

    private string States => string.Join(' ', new[]
    {
        IsInvalid ? "text-field-invalid" : null,
        Disabled ? "text-field-disabled" : null,
        IsReadOnly ? "text-field-read-only" : null,
        Monospace ? "text-field-monospace" : null,
        Cell ? "text-field-cell" : null,
        Rows is not null ? "text-field-rows" : null
    }.OfType<string>());

    // ================================================================== so the page can do it

    /// <summary>Takes the keyboard to the field.</summary>
    public ValueTask FocusAsync() => _input.FocusAsync();

    /// <summary>Selects the whole text, so what is typed in replaces it.</summary>
    public async ValueTask SelectAsync() => await (await ModuleAsync()).InvokeVoidAsync("select", _input);

    // ================================================================== behaviour

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // The tooltip goes first so it can still reach its own script before the field's module is
        // released.
        if (_validation is not null) await _validation.DisposeAsync();
        if (_module is null) return;

        // THE CIRCUIT ALREADY LEFT: an import resolved once the page was gone rejects, and so do these — there is nothing to undo and nowhere to say so.
        try { await _module.DisposeAsync(); }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Throws on every parameter set, so a bad combination fails at the first render instead of
    /// drawing a broken field.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Contradictions a markup cannot express.
        if (Rows is < 1) throw new System.InvalidOperationException($"The field '{Label}' was given Rows {Rows}, and a field of several lines has one line at least.");

        if (Rows is not null && Type != TextFieldType.Text) throw new System.InvalidOperationException($"The field '{Label}' was given Rows and Type {Type}: a field of several lines takes only Type Text.");

        if (Rows is not null && InlineIcon is not null) throw new System.InvalidOperationException($"The field '{Label}' was given Rows and InlineIcon: a field of several lines embeds no button.");

        // A button with only an icon on it needs a name, or a screen reader reads it as nothing.
        if (InlineIcon is not null && string.IsNullOrEmpty(InlineLabel)) throw new System.InvalidOperationException($"The field '{Label}' was given the InlineIcon '{InlineIcon}' without an InlineLabel to name its button.");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Applied after every render — a no-op that costs nothing while the value holds, and the only way to rebind when it changes.
        if (SelectsOnFocus != _selectingOnFocus)
        {
            _selectingOnFocus = SelectsOnFocus;
            // The flag is recorded before the call; if the call throws, the script is not asked
            // again until the parameter changes once more.
            await (await ModuleAsync()).InvokeVoidAsync("selectOnFocus", _input, SelectsOnFocus);
        }

        // A numeric field shows the number pad on a device that has one, and lets through only the characters that may be in a number there.
        var digitsOnly = Type == TextFieldType.Number;

        // Turning Type away from Number also reaches the script, with false, so the filter is
        // removed from the input again.
        if (digitsOnly != _lettingOnlyDigitsIn)
        {
            _lettingOnlyDigitsIn = digitsOnly;
            await (await ModuleAsync()).InvokeVoidAsync("digitsOnly", _input, digitsOnly);
        }

        // Skipped entirely while the field has never been invalid, which keeps the tooltip's
        // script from being loaded for valid fields.
        if (IsInvalid || _validation is not null)
            await Validation.FollowAsync(IsInvalid, _box, _tooltip, ValidationBelow);

        // First render and nothing else — the page has its own way to move the focus, and it must win.
        if (firstRender && Autofocus) await _input.FocusAsync();
    }

    /// <summary>The script module — imported on the first occasion, and handed back only once it has loaded: reading it before that would be to call a function on a promise.</summary>
    private async ValueTask<IJSObjectReference> ModuleAsync() => _module ??= await Script.InvokeAsync<IJSObjectReference>("import", TheModule);

    private Task KeyAsync(KeyboardEventArgs key) => OnKeyDown.InvokeAsync(key);

    /// <summary>
    /// Only toggles state; the next render switches the input's type, and the button's label and
    /// icon follow.
    /// </summary>
    private void Reveal() => _revealed = !_revealed;

    /// <summary>
    /// Checked again here as well as by the disabled attribute, so a click that arrives while the
    /// button is unavailable does nothing.
    /// </summary>
    private Task PressInlineAsync() => Disabled || InlineUnavailable is not null ? Task.CompletedTask : OnInline.InvokeAsync();
}
