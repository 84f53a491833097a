/*
 * Hosts a JavaScript code editor inside a Blazor component and keeps its text and settings in step
 * with the component's parameters. MountAsync imports the module once, after the first render. It
 * passes the module the host element, the starting settings and a DotNetObjectReference, which the
 * script uses to call the JSInvokable methods back on edits, commands and lookups. Each later
 * render compares the parameters against private snapshots and sends only what differs. When the
 * parent supplies a Value the editor did not produce, the render rewrites the text with a diff;
 * edits the editor reported are remembered until the parent echoes them back, so those echoes
 * cause no rewrite.
 */
namespace Jalronor.Sdk.Ui.Components.Editor;

using System.Collections.Generic;
using System.Linq;
using Jalronor.Sdk.Ui.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

/// <summary>The syntax-highlighted and editable code area.</summary>
public sealed partial class CodeEditor : ComponentBase, IAsyncDisposable
{
    /// <summary>The module that mounts every editor.</summary>
    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Editor/CodeEditor.razor.js";
    /// <summary>
    /// Upper bound on remembered edits. At this count the oldest entry is dropped before a new one
    /// is added, so the list never grows past it.
    /// </summary>
    private const int MostTold = 256;
    /// <summary>
    /// Texts passed to ValueChanged that the parent has not yet sent back as Value, oldest first.
    /// OnParametersSet trims the list through a match, and a rewrite clears it.
    /// </summary>
    private readonly List<string> _told = [];
    private ElementReference _host;
    private IJSObjectReference? _module;
    private DotNetObjectReference<CodeEditor>? _self;
    /// <summary>
    /// Last Value seen by OnParametersSet, so repeated parameter passes with the same text return
    /// early.
    /// </summary>
    private string? _given;
    /// <summary>
    /// Text the editor is known to display. It is null until mounted, which also keeps
    /// OnParametersSet from queuing a rewrite before mount.
    /// </summary>
    private string? _shown;
    /// <summary>
    /// A Value waiting to be written into the editor on the next after-render pass.
    /// </summary>
    private string? _toWrite;
    /// <summary>
    /// _spoken, _locked, _marked, _named, _mapped and _folding hold the last settings sent to the
    /// script. OnAfterRenderAsync sends a setting only when its parameter differs from its
    /// snapshot.
    /// </summary>
    private CodeLanguage _spoken;
    private bool _locked;
    private bool _marked;
    /// <summary>
    /// Set by FocusAsync when it is called before mounting; MountAsync focuses once and clears it.
    /// </summary>
    private bool _focusWhenMade;
    private string? _named;
    private bool _mapped;
    private bool _folding;
    /// <summary>
    /// Lists last sent to the script, compared by reference. A new list instance is needed for a
    /// redraw, and an in-place change to the same list is not sent.
    /// </summary>
    private IReadOnlyList<CodeProblem>? _drawn;
    private IReadOnlyList<CodeHint>? _hinted;
    private bool _made;
    /// <summary>
    /// Set first in DisposeAsync so that a MountAsync still awaiting its import releases the module
    /// instead of keeping it.
    /// </summary>
    private bool _disposed;
    [Parameter, EditorRequired] public required string Value { get; set; }
    [Parameter]
    public EventCallback<string> ValueChanged
    {
        get; set;
    }

    [Parameter] public CodeLanguage Language { get; set; }
    [Parameter] public IReadOnlyList<string> Folded { get; set; } = [];
    [Parameter, EditorRequired] public required string Label { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Invalid { get; set; }
    [Parameter]
    public EventCallback OnSubmit
    {
        get; set;
    }

    [Parameter]
    public EventCallback OnSave
    {
        get; set;
    }

    [Parameter]
    public CodeSelection? Selection
    {
        get; set;
    }

    [Parameter]
    public EventCallback OnCompare
    {
        get; set;
    }

    [Parameter]
    public EventCallback<string> OnFind
    {
        get; set;
    }

    [Parameter]
    public EventCallback<string> OnReplace
    {
        get; set;
    }

    [Parameter]
    public EventCallback<SearchMatches> OnFound
    {
        get; set;
    }

    [Parameter] public IReadOnlyList<CodeProblem>? Problems { get; set; }
    [Parameter] public IReadOnlyList<CodeHint>? Hints { get; set; }
    [Parameter] public Func<CodeLocation, Task<CodeDocumentation?>>? Describe { get; set; }
    [Parameter] public Func<CodeLocation, Task<CodeCompletion?>>? Complete { get; set; }
    [Parameter] public bool Foldable { get; set; } = true;
    [Parameter] public bool Minimap { get; set; }
    [Inject]
    private IJSRuntime Script
    {
        get; set;
    } = null!;

    [Inject]
    private Keyboard Keys
    {
        get; set;
    } = null!;

    [Inject]
    private IStringLocalizer<CodeEditor> Text
    {
        get; set;
    } = null!;

    /// <summary>The editor's own phrases in the reader's language.</summary>
    private Dictionary<string, string> Phrases => new(StringComparer.Ordinal)
    {
        ["Control character"] = Text["CodeEditor_ControlCharacter"],
        ["Selection deleted"] = Text["CodeEditor_SelectionDeleted"],
        ["Fold line"] = Text["CodeEditor_Fold"],
        ["Unfold line"] = Text["CodeEditor_Unfold"],
        ["unfold"] = Text["CodeEditor_Unfold"],
        ["folded code"] = Text["CodeEditor_Folded"],
        ["Completion footer"] = Text["CodeEditor_Completion_Footer"]
    };

    /// <summary>Hears every edit the reader makes.</summary>
    [JSInvokable]
    public Task Changed(string text)
    {
        // Recorded before the parent is notified, so a Value equal to this text is not written
        // back.
        _shown = text;

        // Remembered only when a handler exists, since without one no echo arrives to remove the
        // entry.
        if (ValueChanged.HasDelegate)
        {
            // Example: with 256 entries held, the first is removed and the count returns to 256
            // after the add.
            if (_told.Count is MostTold)
            {
                _told.RemoveAt(0);
            }

            _told.Add(text);
        }

        return ValueChanged.InvokeAsync(text);
    }

    /// <summary>Hears the request to submit.</summary>
    [JSInvokable]
    public async Task Submit(string text)
    {
        // Reports the text first if it differs from what is shown, so the parent's Value is
        // current before the submit handler runs.
        await TellAsync(text);
        await OnSubmit.InvokeAsync();
    }

    /// <summary>Hears the request to save.</summary>
    [JSInvokable]
    public async Task Save(string text)
    {
        await TellAsync(text);
        await OnSave.InvokeAsync();
    }

    /// <summary>Hears the request to compare.</summary>
    [JSInvokable]
    public Task Compare() => OnCompare.InvokeAsync();

    /// <summary>Hears the request to find, with the selected text.</summary>
    [JSInvokable]
    public Task Find(string selected) => OnFind.InvokeAsync(selected);

    /// <summary>Hears the request to replace, with the selected text.</summary>
    [JSInvokable]
    public Task Replace(string selected) => OnReplace.InvokeAsync(selected);

    /// <summary>Hears every change in the search's match count.</summary>
    [JSInvokable]
    public Task Found(SearchMatches found) => OnFound.InvokeAsync(found);

    /// <summary>Describes the symbol at the given place.</summary>
    [JSInvokable("Describe")]
    public Task<CodeDocumentation?> DescribeAtAsync(string text, int line, int column)
        => Describe?.Invoke(new CodeLocation { Text = text, Line = line, Column = column })
            ?? Task.FromResult<CodeDocumentation?>(null);

    /// <summary>What may be entered at the given place.</summary>
    [JSInvokable("Complete")]
    public Task<CodeCompletion?> CompleteAtAsync(string text, int line, int column)
        => Complete?.Invoke(new CodeLocation { Text = text, Line = line, Column = column })
            ?? Task.FromResult<CodeCompletion?>(null);

    /// <summary>Looks for what the query names.</summary>
    public async ValueTask<SearchMatches> FindAsync(SearchQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Before mounting there is nothing to search, so an empty result is returned without
        // calling the script.
        if (_module is null)
        {
            return SearchMatches.None;
        }

        // A null reading from the script is also turned into SearchMatches.None.
        return await ModuleReadings.ReadAsync(
            _module, "find", ModuleJsonContext.Default.SearchMatches, _host, query.Text, query.MatchCase, query.Regex)
            ?? SearchMatches.None;
    }

    /// <summary>Selects the next match.</summary>
    public ValueTask<SearchMatches> FindNextAsync() => StepAsync("next");

    /// <summary>Selects the previous match.</summary>
    public ValueTask<SearchMatches> FindPreviousAsync() => StepAsync("previous");

    /// <summary>Replaces the current match.</summary>
    public async ValueTask<SearchMatches> ReplaceAsync(string replacement, bool preserveCase)
    {
        if (_module is null)
        {
            return SearchMatches.None;
        }

        return await ModuleReadings.ReadAsync(
            _module, "replace", ModuleJsonContext.Default.SearchMatches, _host, replacement, preserveCase)
            ?? SearchMatches.None;
    }

    /// <summary>Replaces every match.</summary>
    public async ValueTask<int> ReplaceAllAsync(string replacement, bool preserveCase)
    {
        if (_module is null)
        {
            return 0;
        }

        // Returns the script's count of replacements, or 0 before mounting.
        return await _module.InvokeAsync<int>("replaceAll", _host, replacement, preserveCase);
    }

    /// <summary>Lifts the selection search off the document.</summary>
    public async ValueTask StopFindingAsync()
    {
        if (_module is not null)
        {
            await _module.InvokeVoidAsync("stopFinding", _host);
        }
    }

    /// <summary>Jumps to the next thing said about the document.</summary>
    public async Task NextProblemAsync()
    {
        if (_module is not null)
        {
            await _module.InvokeVoidAsync("nextProblem", _host);
        }
    }

    /// <summary>Jumps to the previous thing said about the document.</summary>
    public async Task PreviousProblemAsync()
    {
        if (_module is not null)
        {
            await _module.InvokeVoidAsync("previousProblem", _host);
        }
    }

    /// <summary>Puts the cursor into this editor, or does so once it is mounted.</summary>
    public async ValueTask FocusAsync()
    {
        if (_module is null)
        {
            // Not mounted yet: the request is remembered and carried out at the end of MountAsync.
            _focusWhenMade = true;
            return;
        }

        await _module.InvokeVoidAsync("focus", _host);
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        _disposed = true;

        if (_module is not null)
        {
            // After the circuit disconnects, the script side is gone. That exception is ignored so
            // disposal still clears the module and the object reference.
            try
            {
                await _module.InvokeVoidAsync("dispose", _host);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }

            _module = null;
        }

        // Released after the script's dispose call, so script callbacks no longer reach this
        // instance.
        _self?.Dispose();
        _self = null;
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        if (string.Equals(Value, _given, StringComparison.Ordinal))
        {
            return;
        }

        _given = Value;

        // A match is an echo of an edit the editor reported. Example: after edits "a" then "ab",
        // _told is ["a","ab"]. Value "a" removes the first entry and returns, and a later Value
        // "ab" empties the list, with no rewrite either time. Older entries go too, because the
        // parent has moved past them.
        var told = _told.IndexOf(Value);

        if (told >= 0)
        {
            _told.RemoveRange(0, told + 1);
            return;
        }

        // Any other Value is a change made by the parent, so it is queued for the after-render
        // pass, which has the module. If Value equals _shown, nothing needs writing.
        if (_shown is not null && !string.Equals(Value, _shown, StringComparison.Ordinal))
        {
            _toWrite = Value;
        }
    }

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The module is mounted on the first render, once the host element reference is valid;
            // later renders only sync.
            await MountAsync();
            return;
        }

        // Either mounting is still in progress or it was abandoned on disposal.
        if (_module is null)
        {
            return;
        }

        if (_spoken != Language)
        {
            _spoken = Language;
            await _module.InvokeVoidAsync("speak", _host, Language.ToString());
        }

        if (_locked != ReadOnly)
        {
            _locked = ReadOnly;
            await _module.InvokeVoidAsync("edit", _host, ReadOnly);
        }

        if (_marked != Invalid)
        {
            _marked = Invalid;
            await _module.InvokeVoidAsync("mark", _host, Invalid);
        }

        if (!string.Equals(_named, Label, StringComparison.Ordinal))
        {
            _named = Label;
            await _module.InvokeVoidAsync("name", _host, Label);
        }

        if (_mapped != Minimap)
        {
            _mapped = Minimap;
            await _module.InvokeVoidAsync("map", _host, Minimap);
        }

        if (_folding != Foldable)
        {
            _folding = Foldable;
            await _module.InvokeVoidAsync("foldable", _host, Foldable);
        }

        // Sends only the differences between the shown text and the new Value, along with both
        // texts. _shown is updated and _told cleared before the await, because the remembered
        // edits refer to text that is being replaced.
        if (_toWrite is string told && _shown is string present)
        {
            _toWrite = null;
            _shown = told;
            _told.Clear();

            // Each change becomes a [From, To, Insert] array for the script.
            var changes = TextDiff.Changes(present, told)
                .Select(change => (object[])[change.From, change.To, change.Insert])
                .ToArray();

            await _module.InvokeVoidAsync("write", _host, changes, present, told);

            // Clearing these snapshots makes the draws below resend the current non-null Problems
            // and Hints over the rewritten text, even when the lists are the same instances.
            _drawn = null;
            _hinted = null;
        }

        // Runs on every render so that new Problems or Hints instances reach the script.
        await DrawProblemsAsync();
        await DrawHintsAsync();
    }

    private async Task MountAsync()
    {
        var module = await Script.InvokeAsync<IJSObjectReference>("import", TheModule);

        // Disposed while the import was awaited: the module is released and nothing is mounted.
        if (_disposed)
        {
            await module.DisposeAsync();
            return;
        }

        _module = module;
        _self = DotNetObjectReference.Create(this);
        // Snapshots start equal to the values passed to mount, so the next after-render pass sends
        // nothing twice.
        _shown = Value;
        _toWrite = null;
        _spoken = Language;
        _locked = ReadOnly;
        _marked = Invalid;
        _named = Label;
        _mapped = Minimap;
        _folding = Foldable;

        await _module.InvokeVoidAsync(
            "mount", _host, Value, Language.ToString(), Label, ReadOnly, Invalid, Selection?.From, Selection?.To,
            Keys.IsMac, Phrases, _self, Folded, new CodeEditorAssists
            {
                Documents = Describe is not null,
                Completes = Complete is not null,
                Finds = OnFind.HasDelegate,
                Compares = OnCompare.HasDelegate,
                Replaces = OnReplace.HasDelegate
            }, Minimap, Foldable);

        // _drawn and _hinted are still null here, so any non-null lists given before mount are
        // drawn now.
        await DrawProblemsAsync();
        await DrawHintsAsync();

        if (_focusWhenMade && !_disposed)
        {
            _focusWhenMade = false;
            await _module.InvokeVoidAsync("focus", _host);
        }

        // Requests another render, so OnAfterRenderAsync runs with the module set and sends any
        // setting or Value that changed while mount was awaited.
        if (!_disposed)
        {
            _made = true;
            StateHasChanged();
        }
    }

    private async ValueTask<SearchMatches> StepAsync(string step)
    {
        if (_module is null)
        {
            return SearchMatches.None;
        }

        // step is the script function name, "next" or "previous".
        return await ModuleReadings.ReadAsync(_module, step, ModuleJsonContext.Default.SearchMatches, _host)
            ?? SearchMatches.None;
    }

    private async Task DrawProblemsAsync()
    {
        // When a list was drawn and Problems becomes null, an empty array is sent, which replaces
        // the drawn entries.
        if (_module is null || ReferenceEquals(_drawn, Problems))
        {
            return;
        }

        _drawn = Problems;

        await _module.InvokeVoidAsync(
            "problems", _host, (Problems ?? []).Select(CodeEditorProblem.Of).ToArray());
    }

    private async Task DrawHintsAsync()
    {
        if (_module is null || ReferenceEquals(_hinted, Hints))
        {
            return;
        }

        _hinted = Hints;

        // The hints go with the localized separator text to CodeEditorHint.Of, which builds what
        // the script receives.
        await _module.InvokeVoidAsync(
            "hints", _host, CodeEditorHint.Of(Hints ?? [], Text["CodeEditor_HintSeparator"]));
    }

    /// <summary>Hears <paramref name="text"/> unless it is what the editor already shows.</summary>
    private Task TellAsync(string text)
        => string.Equals(text, _shown ?? Value, StringComparison.Ordinal) ? Task.CompletedTask : Changed(text);
}
