/*
 * Wraps a YAML code editor pane with a toolbar of reload, decode, metrics, delete, compare and
 * apply actions, plus a hint and an optional notice. Typed text is held in _typed and told to the
 * application through YamlChanged at most once per TheTellingInterval, or at once when apply,
 * compare, decode or disposal needs it. In the decoded view, the shown text comes from a
 * DrawSecretManifest query, and each tell encodes it back through EncodeSecretManifest; text that
 * cannot be encoded goes up through UnencodableChanged instead. Parameter changes reach
 * Revalidate, which cancels the running validation and, after ThePause, asks the dispatcher to
 * draw the problems for the shown text.
 */
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Editor;

/// <summary>
/// The manifest workbench: toolbar, hint and the YAML editor with its problems.
/// </summary>
public sealed class ManifestEditor : ComponentBase, IDisposable
{
    /// <summary>
    /// The pause between the last edit and the validation, so it waits until typing has stopped.
    /// </summary>
    public static readonly TimeSpan ThePause = TimeSpan.FromMilliseconds(400);

    /// <summary>
    /// The document as the application holds it. Null means nothing is loaded: the editor and the
    /// decode button are not drawn, and apply and compare are disabled.
    /// </summary>
    [Parameter]
    public string Yaml { get; set; } = null!;

    /// <summary>
    /// Receives plain typed text, or in the decoded view the encoded form of what was typed.
    /// </summary>
    [Parameter]
    public EventCallback<string> YamlChanged { get; set; }

    /// <summary>
    /// Identifies the document under the editor.
    /// </summary>
    [Parameter]
    public string Version { get; set; } = null!;

    /// <summary>
    /// The decoded text that could not be encoded back. Restored when the page comes back to the
    /// item.
    /// </summary>
    [Parameter]
    public string Unencodable { get; set; }

    /// <summary>
    /// Receives text that failed to encode, and null once a later encode succeeds while a stored
    /// text is present.
    /// </summary>
    [Parameter]
    public EventCallback<string> UnencodableChanged { get; set; }

    /// <summary>
    /// Used both as the section's aria-label and as the editor's label.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    [Parameter, EditorRequired]
    public required LocalizedString Hint { get; set; }

    /// <summary>
    /// Passed as data-count only outside the decoded view.
    /// </summary>
    [Parameter]
    public int? HintCount { get; set; }

    [Parameter]
    public CodeSelection Selection { get; set; }

    [Parameter]
    public IReadOnlyList<string> Folded { get; set; } = [];

    /// <summary>
    /// Together with Applying, sets aria-busy on the section.
    /// </summary>
    [Parameter]
    public bool Loading { get; set; }

    /// <summary>
    /// With a document loaded, this draws a loader in the toolbar; without one, the loader takes
    /// the editor's place.
    /// </summary>
    [Parameter]
    public bool Slow { get; set; }

    /// <summary>
    /// Enables apply through CanApply, as long as CouldApply also holds.
    /// </summary>
    [Parameter]
    public bool Modified { get; set; }

    /// <summary>
    /// While true, apply and compare are disabled and a loader is drawn in the toolbar.
    /// </summary>
    [Parameter]
    public bool Applying { get; set; }

    /// <summary>
    /// Whether this kind can be opened as text at all. The decode control is drawn only when it
    /// can.
    /// </summary>
    [Parameter]
    public bool Decodable { get; set; }

    /// <summary>
    /// Shown between the toolbar and the editor.
    /// </summary>
    [Parameter]
    public RenderFragment Notice { get; set; }

    [Parameter]
    public EventCallback OnReload { get; set; }

    /// <summary>
    /// Invoked only after pending typed text has been told, so the application applies what is on
    /// screen.
    /// </summary>
    [Parameter]
    public EventCallback OnApply { get; set; }

    [Parameter]
    public EventCallback OnCompare { get; set; }

    [Parameter]
    public EventCallback OnDelete { get; set; }

    /// <summary>
    /// Opens this resource's metrics. The toolbar button is drawn only when it is given.
    /// </summary>
    [Parameter]
    public EventCallback OnMetrics { get; set; }

    /// <summary>
    /// Checks unsaved YAML against the kind's rules. Without it only what needs no rules is drawn.
    /// </summary>
    [Parameter]
    public Func<string, CancellationToken, Task<IReadOnlyList<ManifestProblem>>> Validate { get; set; }

    /// <summary>
    /// What editing has found, which no server rule can know.
    /// </summary>
    [Parameter]
    public IReadOnlyList<CodeProblem> Marks { get; set; } = [];

    /// <summary>
    /// Explains the identifier under the caret. Without it nothing is shown.
    /// </summary>
    [Parameter]
    public Func<string, int, int, CancellationToken, Task<ManifestFieldDocumentation>> Describe { get; set; }

    /// <summary>
    /// Offers what can be written at the caret. Without it the editor opens no window.
    /// </summary>
    [Parameter]
    public Func<string, int, int, CancellationToken, Task<ManifestCompletion>> Complete { get; set; }

    [Inject]
    private IStringLocalizer<ManifestEditor> Text { get; set; } = null!;

    /// <summary>
    /// Both the telling timer and the validation pause use this clock rather than the system one.
    /// </summary>
    [Inject]
    private TimeProvider Time { get; set; } = null!;

    /// <summary>
    /// Runs the decode, encode, problems, documentation and completion queries.
    /// </summary>
    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>
    /// Cancelled at disposal. The decode, documentation and completion queries use its token;
    /// encoding does not.
    /// </summary>
    private readonly CancellationTokenSource _alive = new();
    /// <summary>
    /// MinValue means nothing has been told yet, so the first edit is told without waiting.
    /// </summary>
    private DateTimeOffset _toldAt = DateTimeOffset.MinValue;
    /// <summary>
    /// Captured on render. It stays null until the editor has been drawn with a loaded document.
    /// </summary>
    private CodeEditorPane _editor;
    /// <summary>
    /// The text last sent for validation; null when nothing is being validated.
    /// </summary>
    private string _validated;
    private bool _validatedByASchema;
    /// <summary>
    /// The Marks instance last sent, compared by reference rather than by contents.
    /// </summary>
    private IReadOnlyList<CodeProblem> _marked;
    private CancellationTokenSource _validating;
    /// <summary>
    /// The last result drawn. It is passed back as Previous only when the text has not changed.
    /// </summary>
    private ManifestProblemsDrawn _drawn;
    /// <summary>
    /// Non-null while the decoded view is shown; its Binary is sent along with each encode.
    /// </summary>
    private SecretManifestDrawn _decoded;
    private string _decodedText;
    /// <summary>
    /// The Yaml that the decoded view stands for. When Yaml no longer matches it, the document was
    /// changed elsewhere and is decoded again.
    /// </summary>
    private string _source;
    /// <summary>
    /// Text typed but not yet told; null when nothing is pending.
    /// </summary>
    private string _typed;
    private ITimer _telling;
    /// <summary>
    /// The number of encodes in flight. While it is nonzero, OnParametersSetAsync does not decode
    /// again.
    /// </summary>
    private int _encoding;
    /// <summary>
    /// The shown decoded text failed to encode. This blocks apply, compare and leaving the decoded
    /// view.
    /// </summary>
    private bool _unencodable;
    private bool _restored;
    private bool _disposed;

    private bool IsDecoded => _decoded is not null;

    /// <summary>
    /// The application forgot the unencodable text while it is being shown, so the document is
    /// decoded again.
    /// </summary>
    private bool Dropped => _unencodable && Unencodable is null && UnencodableChanged.HasDelegate;

    private string ShownYaml => _decodedText ?? Yaml;

    /// <summary>
    /// Plain typed text that has not been told yet enables apply even before Modified turns true.
    /// Pending decoded text does not, since it may still fail to encode.
    /// </summary>
    private bool CanApply => (Modified || _typed is not null && _decoded is null) && CouldApply;

    private bool CouldApply => !Applying && Yaml is not null && !_unencodable;

    private bool CanCompare => OnCompare.HasDelegate && !Applying && Yaml is not null && !_unencodable;

    private LocalizedString ToolbarHint
        => IsDecoded
            ? Text[_unencodable ? "ManifestEditor_Unencodable" : "ManifestEditor_Decoded"]
            : Hint;

    /// <summary>
    /// Reached by Ctrl+S. The told result covers the render in which the application has not yet
    /// set Modified for the text just told.
    /// </summary>
    private async Task ApplyAsync()
    {
        var told = await TellTheTypedAsync();
        if (CanApply || told && CouldApply)
            await OnApply.InvokeAsync();
    }

    private async Task CompareAsync()
    {
        // Tells first, so CanCompare is checked against the state after any encode.
        await TellTheTypedAsync();
        if (CanCompare)
            await OnCompare.InvokeAsync();
    }

    /// <summary>
    /// Gives the editor the caret.
    /// </summary>
    public async ValueTask FocusAsync()
    {
        if (_editor is not null)
            await _editor.FocusAsync();
    }

    /// <summary>
    /// Applies as Ctrl+S does, and hands the focus back to the editor. The button owns the focus
    /// while the toolbar is around, so without this Ctrl+S would be the only route back to the editor.
    /// </summary>
    private async Task ApplyByButtonAsync()
    {
        // Same check as ApplyAsync, done before moving the focus, so a refused apply leaves the
        // focus on the button.
        var told = await TellTheTypedAsync();
        if (!CanApply && (!told || !CouldApply))
            return;

        await FocusAsync();
        await OnApply.InvokeAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs once. The first parameters may carry an unencodable text left from an earlier visit
        // to the item.
        if (!_restored)
        {
            _restored = true;

            if (Decodable && Unencodable is not null && Yaml is not null)
            {
                await RestoreAsync(Unencodable);
                return;
            }
        }

        // A change to Yaml that did not come from this view's own encode replaces the decoded
        // text. The check is skipped while an encode is running.
        if (IsDecoded && _encoding is 0 && (!string.Equals(Yaml, _source, StringComparison.Ordinal) || Dropped))
        {
            await DecodeAsync();
            return;
        }

        Revalidate();
    }

    private async Task ToggleDecodedAsync()
    {
        // Pending decoded edits are encoded before the view switches, so they are not lost.
        await TellTheTypedAsync();

        if (IsDecoded)
        {
            // While the text is unencodable, leaving the decoded view is refused, because the
            // plain YAML cannot hold it.
            if (!_unencodable)
                ShowDecoded(null, null);
        }
        else
        {
            await DecodeAsync();
        }
    }

    /// <summary>
    /// Decodes the current Yaml to get its Binary and hints, then shows the stored text in place of
    /// the fresh decoding. If decoding yields nothing, the stored text is not shown.
    /// </summary>
    private async Task RestoreAsync(string unencodable)
    {
        await DecodeAsync();

        if (IsDecoded)
        {
            _decodedText = unencodable;
            _unencodable = true;
            Revalidate();
        }
    }

    private async Task DecodeAsync()
    {
        var yaml = Yaml;
        var decoding = yaml is null
            ? null
            : await Dispatcher.QueryAsync(new DrawSecretManifest { Yaml = yaml }, _alive.Token);

        // If Yaml changed while the query ran, the result is dropped as stale.
        if (string.Equals(yaml, Yaml, StringComparison.Ordinal))
            ShowDecoded(decoding, yaml);
    }

    /// <summary>
    /// Null decoding returns to the plain view and clears _source. Either way the unencodable flag
    /// is reset.
    /// </summary>
    private void ShowDecoded(SecretManifestDrawn decoding, string source)
    {
        _decoded = decoding;
        _decodedText = decoding?.Yaml;
        _unencodable = false;
        _source = decoding is null ? null : source;
        Revalidate();
    }

    private Task TypedAsync(string text)
    {
        _typed = text;

        // Keeps the decoded text in step, so a re-render before the tell still shows what was
        // typed.
        if (_decoded is not null)
            _decodedText = text;

        // For example, told at 1000 ms and typed again at 1100 ms gives a wait of 1000 + 250 -
        // 1100 = 150 ms.
        var wait = _toldAt == DateTimeOffset.MinValue ? TimeSpan.Zero : _toldAt + TheTellingInterval - Time.GetUtcNow();

        if (wait <= TimeSpan.Zero)
            return TellTheTypedAsync();

        // ??= leaves a running timer alone, so later keystrokes are picked up when it fires. The
        // timer fires once, and its callback marshals onto the renderer with InvokeAsync.
        _telling ??= Time.CreateTimer(static s => _ = ((ManifestEditor)s!).InvokeAsync(((ManifestEditor)s).TellByTheClockAsync),
            this, wait, Timeout.InfiniteTimeSpan);

        return Task.CompletedTask;
    }

    private async Task TellByTheClockAsync()
    {
        if (_disposed)
            return;

        await TellTheTypedAsync();

        // The timer is not a UI event, so the component has to ask for a render itself.
        if (!_disposed)
            StateHasChanged();
    }

    /// <summary>
    /// The least time between two tells of what was typed.
    /// </summary>
    public static readonly TimeSpan TheTellingInterval = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Returns true when there was text to tell, even when a stale encode result was dropped.
    /// </summary>
    private async Task<bool> TellTheTypedAsync()
    {
        // This tell covers whatever the timer was waiting for.
        _telling?.Dispose();
        _telling = null;

        var text = _typed;

        if (text is null)
            return false;

        // Cleared before any await, so typing during an encode starts a new pending text.
        _typed = null;
        _toldAt = Time.GetUtcNow();

        var decoded = _decoded;

        if (decoded is null)
        {
            await YamlChanged.InvokeAsync(text);
            return true;
        }

        _encoding++;

        try
        {
            // Not cancelled by disposal, so the tell that Dispose starts can still reach the
            // application.
            var encoded = await Dispatcher.QueryAsync(
                new EncodeSecretManifest { Yaml = text, Binary = decoded.Binary },
                CancellationToken.None);

            // The view was switched, or more was typed, while the encode ran; this result no
            // longer matches the shown text.
            if (!ReferenceEquals(_decoded, decoded) || !string.Equals(text, _decodedText, StringComparison.Ordinal))
                return true;

            _unencodable = encoded is null;

            if (encoded is null)
            {
                // The parameters will not change for this, so the problems are redrawn here for
                // the text now marked unencodable.
                if (!_disposed)
                    Revalidate();

                await UnencodableChanged.InvokeAsync(text);
                return true;
            }

            // Set before YamlChanged, so the parameters that follow find Yaml equal to _source and
            // do not decode again.
            _source = encoded;

            if (Unencodable is not null)
                await UnencodableChanged.InvokeAsync(null);

            await YamlChanged.InvokeAsync(encoded);
            return true;
        }
        finally
        {
            _encoding--;
        }
    }

    /// <summary>
    /// Called on parameter changes and decode switches. It decides whether validation is needed and
    /// how long to wait first.
    /// </summary>
    private void Revalidate()
    {
        var text = Yaml is null ? null : ShownYaml;

        // With no validator and no marks there is nothing to draw, so earlier results are cleared.
        if (text is null || Validate is null && Marks.Count is 0)
        {
            StopValidating();
            _validated = null;
            _marked = null;
            _drawn = null;
            return;
        }

        var unchanged = string.Equals(_validated, text, StringComparison.Ordinal)
                         && _validatedByASchema == (Validate is not null);

        // The same text, the same validator presence and the same Marks instance need no new run.
        if (unchanged && ReferenceEquals(_marked, Marks))
            return;

        // No pause for the first text or when only the marks changed. An edited text waits
        // ThePause, so typing at 100 ms intervals validates 400 ms after the last key.
        var pause = _validated is null || unchanged ? TimeSpan.Zero : ThePause;
        _validated = text;
        _validatedByASchema = Validate is not null;
        _marked = Marks;

        // Only the newest run may draw; the older one is cancelled first.
        StopValidating();
        _validating = new();
        // The previous drawing turns up with the ask rather than when the problems arrive. Arriving
        // there is too late: a response carries no keys, so the diff of a response would erase the
        // span the question was asked with.
        _ = DrawTheProblemsAsync(pause, new()
        {
            Yaml = text,
            Validate = Validate,
            Marks = Marks,
            Previous = unchanged ? _drawn : null
        }, _validating.Token);
    }

    public void Dispose()
    {
        // The application owns what was typed because the view is already somewhere else when the
        // pause runs out; telling it here is what keeps navigating away from losing a secret.
        if (_typed is not null)
            _ = TellTheTypedAsync();

        // Set after the tell starts, so the tell's synchronous part still runs as usual.
        _disposed = true;
        _telling?.Dispose();
        _telling = null;

        // Stops any pending validation from drawing into a disposed component.
        StopValidating();

        // Cancels before it disposes, so an offer already in flight is asked to stop rather than
        // answered into a page that has gone.
        _alive.Cancel();
        _alive.Dispose();
    }
        /// <summary>
        /// Null when no Describe is given, so the editor asks for nothing.
        /// </summary>
        private Func<CodeLocation, Task<CodeDocumentation>> Documenting =>
            Describe is null ? null : DocumentedAsync;

        private async Task<CodeDocumentation> DocumentedAsync(CodeLocation at)
        {
            // Describe may have been removed, or the component disposed, since the editor took
            // this delegate.
            if (Describe is null || _disposed)
                return null;

            try
            {
                return await Dispatcher.QueryAsync(new DrawManifestDocumentation
                {
                    Describe = Describe,
                    Yaml = at.Text,
                    Line = at.Line,
                    Column = at.Column
                }, _alive.Token);
            }
            catch (OperationCanceledException) when (_disposed)
            {
                // Only cancellation caused by disposal is swallowed here; other cancellations
                // propagate.
                return null;
            }
        }

        /// <summary>
        /// Null when no Complete is given, so the editor opens no completion window.
        /// </summary>
        private Func<CodeLocation, Task<CodeCompletion>> Completing =>
            Complete is null ? null : CompletedAsync;

        private async Task<CodeCompletion> CompletedAsync(CodeLocation at)
        {
            if (Complete is null || _disposed)
                return null;

            try
            {
                return await Dispatcher.QueryAsync(new DrawManifestCompletion
                {
                    Complete = Complete,
                    Yaml = at.Text,
                    Line = at.Line,
                    Column = at.Column
                }, _alive.Token);
            }
            catch (OperationCanceledException) when (_disposed)
            {
                return null;
            }
        }

    /// <summary>
    /// Cancels before disposing, so the running DrawTheProblemsAsync sees cancellation rather than
    /// a disposed source.
    /// </summary>
    private void StopValidating()
    {
        _validating?.Cancel();
        _validating?.Dispose();
        _validating = null;
    }

    private async Task DrawTheProblemsAsync(TimeSpan pause, DrawManifestProblems asked, CancellationToken cancellationToken)
    {
        try
        {
            // The pause uses the injected clock and ends early on cancellation.
            if (pause > TimeSpan.Zero)
                await Task.Delay(pause, Time, cancellationToken);

            var drawn = await Dispatcher.QueryAsync(asked, cancellationToken);

            // A query may complete after its run was cancelled; only the newest result may be
            // drawn.
            if (cancellationToken.IsCancellationRequested)
                return;

            _drawn = drawn;
            // InvokeAsync routes the re-render through the renderer's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // A newer text replaced this one; the response the server still owed it changed nothing.
        }
    }

    /// <summary>
    /// Each branch keeps fixed sequence numbers, so the diff matches elements across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "manifest-editor");
        builder.AddAttribute(2, "aria-label", Label);
        builder.AddAttribute(3, "aria-busy", Loading || Applying ? "true" : "false");
        builder.AddAttribute(4, "data-version", Version);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "manifest-editor-toolbar");
        builder.AddAttribute(8, "role", "toolbar");
        builder.AddAttribute(9, "aria-label", Text["ManifestEditor_Actions"].Value);

        if (OnReload.HasDelegate)
        {
            builder.OpenComponent<ToolbarButton>(11);
            builder.AddComponentParameter(12, "data-action", "reload");
            builder.AddComponentParameter(13, "Icon", "general/refresh");
            builder.AddComponentParameter(14, "Label", Text["ManifestEditor_Reload"].Value);
            builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, OnReload));
            builder.CloseComponent();
        }

        // Drawn only for kinds that can be decoded, and only once a document is loaded.
        if (Decodable && Yaml is not null)
        {
            builder.OpenComponent<ToolbarButton>(16);
            builder.AddComponentParameter(17, "data-action", "decode");
            builder.AddComponentParameter(18, "Icon", IsDecoded ? "general/hide" : "general/show");
            builder.AddComponentParameter(19, "Label", Text["ManifestEditor_Decode"].Value);
            builder.AddComponentParameter(20, "Toggled", IsDecoded);
            builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, ToggleDecodedAsync));
            builder.CloseComponent();
        }

        if (OnMetrics.HasDelegate)
        {
            builder.OpenComponent<ToolbarButton>(22);
            builder.AddComponentParameter(23, "data-action", "metrics");
            builder.AddComponentParameter(24, "Icon", "toolwindow/profiler");
            builder.AddComponentParameter(25, "Label", Text["ManifestEditor_Metrics"].Value);
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, OnMetrics));
            builder.CloseComponent();
        }

        if (OnDelete.HasDelegate)
        {
            builder.OpenComponent<ToolbarButton>(27);
            builder.AddComponentParameter(28, "data-action", "delete");
            builder.AddComponentParameter(29, "Label", Text["ManifestEditor_Delete"].Value);
            builder.AddComponentParameter(30, "ShowsLabel", true);
            builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create(this, OnDelete));
            builder.CloseComponent();
        }

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "manifest-editor-hint");
        builder.OpenComponent<Jalronor.Sdk.Ui.Primitives.Feedback.Hint>(35);
        builder.AddComponentParameter(36, "data-message", ToolbarHint.Name);
        // Outside the decoded view, the count shown belongs to the caller's hint.
        builder.AddComponentParameter(37, "data-count", IsDecoded ? null : HintCount);
        builder.AddComponentParameter(38, "Text", ToolbarHint.Value);
        builder.CloseComponent();
        builder.CloseElement();

        if (Slow && Yaml is not null)
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "manifest-editor-busy");
            builder.OpenComponent<Loader>(42);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (Applying)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "manifest-editor-busy");
            builder.OpenComponent<Loader>(46);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (OnCompare.HasDelegate)
        {
            builder.OpenComponent<Button>(47);
            builder.AddComponentParameter(48, "data-action", "compare");
            builder.AddComponentParameter(49, "Label", Text["ManifestEditor_Compare"].Value);
            builder.AddComponentParameter(50, "Disabled", !CanCompare);
            builder.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create(this, CompareAsync));
            builder.CloseComponent();
        }

        // Always drawn; CanApply only switches whether it is disabled.
        builder.OpenComponent<Button>(52);
        builder.AddComponentParameter(53, "data-action", "apply");
        builder.AddComponentParameter(54, "Label", Text["ManifestEditor_Apply"].Value);
        builder.AddComponentParameter(55, "Variant", ButtonVariant.Primary);
        builder.AddComponentParameter(56, "Disabled", !CanApply);
        builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create(this, ApplyByButtonAsync));
        builder.CloseComponent();

        builder.CloseElement();

        if (Notice is not null)
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "manifest-editor-notice");
            builder.AddContent(61, Notice);
            builder.CloseElement();
        }

        if (Yaml is not null)
        {
            builder.OpenComponent<CodeEditorPane>(62);
            builder.AddComponentParameter(63, "Value", ShownYaml);
            // Edits go through the throttle in TypedAsync, not straight to YamlChanged.
            builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, TypedAsync));
            // Ctrl+S and the editor's compare shortcut take the same paths as the toolbar, without
            // moving the focus.
            builder.AddComponentParameter(65, "OnSave", EventCallback.Factory.Create(this, ApplyAsync));
            builder.AddComponentParameter(66, "OnCompare", EventCallback.Factory.Create(this, CompareAsync));
            builder.AddComponentParameter(67, "Language", CodeLanguage.Yaml);
            builder.AddComponentParameter(68, "Foldable", true);
            builder.AddComponentParameter(69, "Minimap", true);
            builder.AddComponentParameter(70, "Folded", Folded);
            builder.AddComponentParameter(71, "Selection", Selection);
            // Null until the first problems result arrives.
            builder.AddComponentParameter(72, "Problems", _drawn?.Drawn);
            // Hints come only from a decoding, so the plain view shows none.
            builder.AddComponentParameter(73, "Hints", _decoded?.Hints);
            builder.AddComponentParameter(74, "Describe", Documenting);
            builder.AddComponentParameter(75, "Complete", Completing);
            builder.AddComponentParameter(76, "Label", Label);
            builder.AddComponentReferenceCapture(77, value => _editor = (CodeEditorPane)value);
            builder.CloseComponent();
        }
        else if (Slow)
        {
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "manifest-editor-state");
            builder.OpenComponent<Loader>(81);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
