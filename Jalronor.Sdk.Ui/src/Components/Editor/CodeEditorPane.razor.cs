using System.Threading;
using Jalronor.Sdk.Ui.Components.Forms;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>The <see cref="CodeEditor"/> with its find/replace: <kbd>Ctrl+F</kbd> / <kbd>Ctrl+H</kbd> raise
/// a search bar over it (<see cref="Searchable"/>, on by default) and the selected text seeds it.</summary>
public sealed partial class CodeEditorPane : ComponentBase, IDisposable
{
    /// <summary>How many lines a text needs before the minimap is shown.</summary>
    public const int FewestLinesMapped = 40;

    CodeEditor? _editor;
    InlineSearch? _search;
    bool _searching, _replacing, _focusTheSearch;
    SearchMatches? _found;
    bool _preserveCase;
    int? _replaced;

    /// <summary>The last <see cref="Value"/> this component was given; when it moves on, the UI owns
    /// the text (loaded, saved) and wins over what was being typed.</summary>
    string? _given;
    /// <summary>Whether <see cref="_given"/> is a lot of lines: measured when it is given, so the
    /// minimap never counts them again.</summary>
    bool _long;

    SearchQuery _query = new() { Text = string.Empty };
    string _replacement = string.Empty;

    /// <summary>What the editor holds right now: every keystroke, whether or not the page has asked for
    /// the value (<see cref="ValueChanged"/>) - the assists work on this, not on the bound value.</summary>
    string? _text;
    string? _typed;
    ITimer? _wait;

    [Parameter, EditorRequired] public required string Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public CodeLanguage? Language { get; set; }
    [Parameter, EditorRequired] public required string Label { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Invalid { get; set; }
    [Parameter] public EventCallback OnSubmit { get; set; }
    [Parameter] public EventCallback OnSave { get; set; }
    [Parameter] public CodeSelection? Selection { get; set; }
    [Parameter] public EventCallback OnCompare { get; set; }
    [Parameter] public IReadOnlyList<CodeProblem>? Problems { get; set; }
    [Parameter] public IReadOnlyList<CodeHint>? Hints { get; set; }

    /// <summary>Asks the page about the symbol at a location; when it knows none and
    /// <see cref="ValueHints"/> is on, what <see cref="Components.Editor.Assists.ValueHints.At"/> says is shown.</summary>
    [Parameter] public Func<CodeLocation, Task<CodeDocumentation?>>? Describe { get; set; }

    [Parameter] public Func<CodeLocation, Task<CodeCompletion?>>? Complete { get; set; }

    /// <summary><kbd>Ctrl+F</kbd> and <kbd>Ctrl+H</kbd> raise the search over the editor.</summary>
    [Parameter] public bool Searchable { get; set; } = true;

    [Parameter] public bool Replaceable { get; set; }

    /// <summary>What the page has folded, passed on to the editor.</summary>
    [Parameter] public IReadOnlyList<string> Folded { get; set; } = Array.Empty<string>();

    /// <summary>Lets blocks of lines be folded; off by default.</summary>
    [Parameter] public bool Foldable { get; set; }

    /// <summary>Shows a minimap beside the text once it runs past <see cref="FewestLinesMapped"/> lines.</summary>
    [Parameter] public bool Minimap { get; set; }

    /// <summary>Wants the edited JSON read - off unless the page holds one
    /// (<see cref="Components.Editor.Assists.JsonInspections"/>).</summary>
    [Parameter] public bool JsonAssists { get; set; }

    /// <summary>Wants the known values marked - off unless the page holds the sets behind them
    /// (<see cref="Components.Editor.Assists.ValueHints"/>).</summary>
    [Parameter] public bool ValueHints { get; set; }

    /// <summary>How long the editor has to sit before it is read through, so that the read does not
    /// run on every keystroke.</summary>
    public static readonly TimeSpan AssistedAfter = TimeSpan.FromMilliseconds(300);

    [Inject] Components.Editor.Assists.JsonInspections Inspections { get; set; } = default!;
    [Inject] Components.Editor.Assists.ValueHints Values { get; set; } = default!;
    [Inject] TimeProvider Clock { get; set; } = default!;

    bool Hinting => JsonAssists || ValueHints;

    /// <summary>What the page gave joined with what was read of the text.</summary>
    IReadOnlyList<CodeProblem>? _problemsShown;
    IReadOnlyList<CodeHint>? _hintsShown;
    Func<CodeLocation, Task<CodeDocumentation?>>? _describeShown;

    /// <summary>What is shown - what the page gave and what was read of the text, when it was.</summary>
    IReadOnlyList<CodeProblem>? ProblemsShown => JsonAssists ? _problemsShown : Problems;
    IReadOnlyList<CodeHint>? HintsShown => Hinting ? _hintsShown : Hints;

    /// <summary>What the pointer is told: the page is asked first, then the known values.</summary>
    Func<CodeLocation, Task<CodeDocumentation?>>? DescribeShown =>
        Hinting ? _describeShown : Describe;

    /// <summary>Whether the page can have the matches it found replaced.</summary>
    bool CanReplace => Searchable && Replaceable && !ReadOnly;

    /// <summary>Moves the caret to the editor.</summary>
    public ValueTask FocusAsync() => _editor?.FocusAsync() ?? ValueTask.CompletedTask;

    public void Dispose()
    {
        // The flag is set before the timer is disposed, so a callback that is already queued finds
        // it and does nothing.
        _disposed = true;
        _wait?.Dispose();
    }

    protected override void OnInitialized()
        => _describeShown = DescribeAsync;

    protected override void OnParametersSet()
    {
        // Value counts as given only when it differs from the last Value passed in. Renders that
        // pass the same string again change nothing.
        var given = !string.Equals(Value, _given, StringComparison.Ordinal);
        if (given)
        {
            _given = Value;
            _long = IsLong(Value);
        }
        // A given Value that matches what was last typed is the page echoing the keystroke back,
        // so the editor keeps its own text. Only a different value, such as one that was loaded or
        // saved, replaces it.
        var taken = given && !string.Equals(Value, _typed, StringComparison.Ordinal);
        // On the first render _text is still null and has to start from Value.
        if (taken || _text is null)
        {
            _text = Value;
            _typed = null;
        }
        // The previous switches are kept so that turning an assist on or off reads the text again
        // at once, without waiting for a keystroke.
        var toggled = JsonAssists != _assists.Json || ValueHints != _assists.Values;
        _assists = (JsonAssists, ValueHints);
        if (Hinting && (toggled || taken))
        {
            // The pending read is stopped because the text is being read now. Otherwise the timer
            // would read the same text a second time.
            _wait?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            Assist(_text);
        }
        else
        {
            // With nothing to read, Join only rebuilds a list when the page has handed over
            // another collection.
            Join();
        }
        // Replace mode is dropped whenever the page makes replacing impossible, for example by
        // turning on ReadOnly.
        if (!CanReplace)
            _replacing = false;
    }

    /// <summary>Focuses the search the moment it opens - the rendering happens after the toggling,
    /// so the box has to appear before it can be focused.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focusTheSearch || _search is null)
            return;
        _focusTheSearch = false;
        await _search.FocusAsync();
    }

    /// <summary>Whether the text runs past <see cref="FewestLinesMapped"/> lines; counts no further
    /// than that.</summary>
    static bool IsLong(string text)
    {
        var lines = 1;
        foreach (var character in text)
        {
            // Line counting starts at one because a text with no line break is still one line. The
            // loop returns at the 40th break, when the text has 41 lines, so a long text is never
            // scanned past that point.
            if (character == '\n' && ++lines > FewestLinesMapped)
                return true;
        }
        return false;
    }

    /// <summary>Every keystroke is kept at once, read a little while after, and reported to the
    /// page at once.</summary>
    Task TypedAsync(string text)
    {
        _long = IsLong(text);
        _text = text;
        _typed = text;
        if (Hinting)
        {
            // The timer is made once and reused. Its callback runs off the renderer, so
            // InvokeAsync brings it back before any state is touched.
            _wait ??= Clock.CreateTimer(_ => _ = InvokeAsync(AssistTyped),
                null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // Each keystroke pushes the one-shot deadline out again. The read runs only after
            // AssistedAfter of quiet, so a burst of typing leads to a single read.
            _wait.Change(AssistedAfter, Timeout.InfiniteTimeSpan);
        }
        // The page is told at once. Only the read waits for the quiet period.
        return ValueChanged.InvokeAsync(text);
    }

    /// <summary>What was typed has been quiet for a while.</summary>
    void AssistTyped()
    {
        // The timer can still fire after Dispose or after the assists are turned off, so both are
        // checked before reading.
        if (_text is not null && Hinting && !_disposed)
        {
            Assist(_text);
            StateHasChanged();
        }
    }

    /// <summary>Reads what the text has to say - its JSON and its spelled out values - and joins what
    /// the page says to it.</summary>
    void Assist(string text)
    {
        // Problems from the JSON read are kept only while JsonAssists is on. ProblemsShown ignores
        // them otherwise.
        _inspected = JsonAssists ? Inspections.Of(text) : Array.Empty<CodeProblem>();
        _hinted = ValueHints ? Values.Of(text) : Array.Empty<CodeHint>();
        // Clearing both lists makes Join rebuild them from the fresh read even when the page's
        // collections are the same instances.
        _problemsShown = null;
        _hintsShown = null;
        Join();
    }

    /// <summary>What the page says about a symbol - and when it says nothing, what the known values say.</summary>
    async Task<CodeDocumentation?> DescribeAsync(CodeLocation location)
        => (Describe is null ? null : await Describe(location)) ?? (ValueHints ? Values.At(location) : null);

    /// <summary>Joins what the page says with what was read of the text - anew only when the page
    /// hands over another collection or the text was read again, so not every render hands the
    /// editor a fresh one.</summary>
    void Join()
    {
        // The check is by reference, so a page that changes a list in place without handing over a
        // new one keeps the old join.
        if (_problemsShown is null || !ReferenceEquals(_joinedProblems, Problems))
        {
            _joinedProblems = Problems;
            // The page's problems come first and the ones read from the text follow them. A null
            // list from the page counts as empty.
            _problemsShown = [.. Problems ?? [], .. _inspected];
        }
        if (_hintsShown is null || !ReferenceEquals(_joinedHints, Hints))
        {
            _joinedHints = Hints;
            _hintsShown = [.. Hints ?? [], .. _hinted];
        }
    }

    IReadOnlyList<CodeProblem>? _joinedProblems;
    IReadOnlyList<CodeHint>? _joinedHints;
    (bool Json, bool Values) _assists;
    bool _disposed;
    IReadOnlyList<CodeProblem> _inspected = Array.Empty<CodeProblem>();
    IReadOnlyList<CodeHint> _hinted = Array.Empty<CodeHint>();

    /// <summary>Opens the search - over the editor's selection when it has one, over what was last
    /// searched otherwise - and runs it; every next search from the bar's own box runs the same way.</summary>
    async Task OpenAsync(string selected, bool replacing)
    {
        // A replace shortcut opens nothing when replacing is not allowed, rather than opening a
        // plain search.
        if (replacing && !CanReplace)
            return;
        // An empty selection keeps the last query, so the bar reopens on the previous search.
        if (!string.IsNullOrEmpty(selected))
            _query = _query with { Text = selected };
        _searching = true;
        _replacing = replacing;
        _replaced = null;
        // The bar is focused only after the next render, once it exists.
        _focusTheSearch = true;
        // An empty query is not run. The bar opens without any matches.
        if (!string.IsNullOrEmpty(_query.Text) && _editor is not null)
            _found = await _editor.FindAsync(_query);
    }

    async Task SearchAsync(SearchQuery query)
    {
        _query = query;
        _replaced = null;
        if (_editor is not null)
            _found = await _editor.FindAsync(query);
    }

    async Task NextAsync()
    {
        _replaced = null;
        if (_editor is not null)
            _found = await _editor.FindNextAsync();
    }

    async Task PreviousAsync()
    {
        _replaced = null;
        if (_editor is not null)
            _found = await _editor.FindPreviousAsync();
    }

    void ShowReplacement(bool on) => _replacing = on && CanReplace;

    async Task ReplaceAsync()
    {
        _replaced = null;
        if (_editor is not null && CanReplace)
            _found = await _editor.ReplaceAsync(_replacement, _preserveCase);
    }

    async Task ReplaceAllAsync()
    {
        if (_editor is not null && CanReplace)
            _replaced = await _editor.ReplaceAllAsync(_replacement, _preserveCase);
    }

    /// <summary>Shows where there is to go, wherever the answer comes back - closing the search takes
    /// the left-behind matches too, so an answer reaching after then would light up a search long gone.</summary>
    void Found(SearchMatches found)
    {
        // An answer that arrives after the search has closed is dropped, so it cannot light up
        // matches again.
        if (_searching)
            _found = found;
    }

    async Task CloseAsync()
    {
        // Closing also clears the count from the last replace-all, so a reopened bar starts
        // without it.
        _searching = _replacing = false;
        _found = null;
        _replaced = null;
        if (_editor is not null)
            await _editor.StopFindingAsync();
    }
}
