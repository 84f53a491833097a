using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Forms;

/// <summary>An inline floating search bar. The parent renders the match count.</summary>
/// <remarks>
/// <para>The query lives in a <c>@bind-Query</c> parent. It emits a new query on every stroke
/// through <c>QueryChanged</c> and decides nothing else. The parent counts the matches and
/// reports <c>Total</c> and <c>Current</c> back. Zero total reads no results. Null total reads
/// the empty state. A positive total reads the position.</para>
/// <para>Counting happens in the parent because only the parent can see both ends of the match.
/// A run split across a shaping boundary still counts once. A per page count to per page number
/// mapping double counts it. The count lives where the matches live.</para>
/// <para>Replacement returns the same way. The bar renders the widget. The parent performs it.
/// The replacement is edited in <c>Replacement</c> and read from the following event. A toggle
/// opens it. A button on its row performs the worded replace and the whole count replace.
/// <c>Replaced</c> reads the count the whole replace changed. The bar renders what it is given.</para>
/// <para>The steps buttons always render. Without <c>OnNext</c> and <c>OnPrevious</c> they are
/// present but do nothing. A host without navigation simply does not supply them. The slot is
/// here so that adding navigation later is not a variant change.</para>
/// </remarks>
public sealed partial class InlineSearch : ComponentBase, IAsyncDisposable
{
    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Forms/InlineSearch.razor.js";

    private static readonly KeyShortcut[] PreviousKeys =
    [
        new() { Key = "Enter", Shift = true },
        new() { Key = "F3", Shift = true },
    ];

    private static readonly KeyShortcut[] NextKeys = [new() { Key = "Enter" }, new() { Key = "F3" }];

    private static readonly KeyShortcut CloseKey = new() { Key = "Escape" };

    private ElementReference _root;
    private Primitives.Inputs.SearchField? _field;
    private Task? _keeping;
    private IJSObjectReference? _module;
    private DotNetObjectReference<InlineSearch>? _self;
    private bool _disposed;

    [Parameter, EditorRequired] public required SearchQuery Query { get; set; }
    [Parameter] public EventCallback<SearchQuery> QueryChanged { get; set; }
    [Parameter] public int? Total { get; set; }
    [Parameter] public int Current { get; set; }
    [Parameter] public bool Invalid { get; set; }
    [Parameter] public EventCallback OnNext { get; set; }
    [Parameter] public EventCallback OnPrevious { get; set; }
    [Parameter] public bool Filtered { get; set; }
    [Parameter] public EventCallback<bool> FilteredChanged { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public bool Replacing { get; set; }
    [Parameter] public EventCallback<bool> ReplacingChanged { get; set; }
    [Parameter] public string Replacement { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> ReplacementChanged { get; set; }
    [Parameter] public bool PreserveCase { get; set; }
    [Parameter] public EventCallback<bool> PreserveCaseChanged { get; set; }
    [Parameter] public EventCallback OnReplace { get; set; }
    [Parameter] public EventCallback OnReplaceAll { get; set; }
    [Parameter] public int? Replaced { get; set; }
    [Inject] private IStringLocalizer<InlineSearch> Text { get; set; } = default!;
    [Inject] private Keyboard Keys { get; set; } = default!;
    [Inject] private IJSRuntime Script { get; set; } = default!;

    /// <summary>
    /// This is only exposed to script as data-steps. The buttons render either way.
    /// </summary>
    private bool Steps => OnNext.HasDelegate || OnPrevious.HasDelegate;

    /// <summary>
    /// The replace row exists only when the parent binds Replacing. A bare Replacing value without
    /// the callback keeps the row hidden.
    /// </summary>
    private bool Replaces => ReplacingChanged.HasDelegate;

    private bool IsReplacing => Replaces && Replacing;

    /// <summary>
    /// Zero matches mark the field invalid only while a query is typed and no replace count is
    /// shown. A whole replace leaves Total at zero without meaning the query failed.
    /// </summary>
    private bool IsInvalid => Invalid || (Total == 0 && !Replaced.HasValue && !string.IsNullOrEmpty(Query.Text));

    /// <summary>
    /// A replace count takes precedence over match counts. Current 0 means no position, so 5
    /// matches with Current 0 read as a total, and Current 2 reads as 2 of 5.
    /// </summary>
    private string? Counted => Replaced switch
    {
        1 => Text["InlineSearch_OneReplaced"],
        { } done => Text["InlineSearch_Replaced", done],
        _ => Total switch
        {
            null => null,
            _ when Invalid || string.IsNullOrEmpty(Query.Text) => null,
            0 => Text["InlineSearch_NoResults"],
            1 when Current == 0 => Text["InlineSearch_OneResult"],
            { } all when Current == 0 => Text["InlineSearch_Results", all],
            { } all => Text["InlineSearch_Position", Current, all],
        },
    };

    /// <summary>Places the caret in the query field.</summary>
    public ValueTask FocusAsync() => _field?.FocusAsync() ?? ValueTask.CompletedTask;

    [JSInvokable("Close")]
    public Task CloseAsync() => InvokeAsync(() => OnClose.InvokeAsync());

    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        // If the module never arrived there is no "release" to call, but the .NET reference may
        // still exist and must be freed.
        if (_module is null)
        {
            _self?.Dispose();
            return;
        }

        try
        {
            await _module.InvokeVoidAsync("release", _root);
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
        finally
        {
            // The self reference is disposed last, after "release", so script holding it is
            // released before the target goes away.
            _self?.Dispose();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Every render awaits the same KeepAsync task, so the module is imported and "keep" runs
        // only once however many renders overlap. A failed run clears the field, so the next
        // render starts a fresh attempt.
        Task keeping = _keeping ?? (_keeping = KeepAsync());
        try
        {
            await keeping;
        }
        catch when (ReferenceEquals(_keeping, keeping))
        {
            _keeping = null;
            if (!_disposed)
            {
                // Failures after disposal are swallowed, because teardown can race the import.
                // Before disposal they surface to the renderer.
                throw;
            }
        }
    }

    private async Task KeepAsync()
    {
        _module ??= await Script.InvokeAsync<IJSObjectReference>("import", TheModule);
        // Disposal may have run while the import was pending and seen a null _module. Releasing
        // here stops the module reference from outliving the component.
        if (_disposed)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }

            return;
        }

        _self ??= DotNetObjectReference.Create(this);
        await _module.InvokeVoidAsync("keep", _root, _self);
    }

    private string WriteTheKeys(KeyShortcut[] keys) => string.Join(' ', System.Linq.Enumerable.Select(keys, Keys.Write));

    /// <summary>
    /// Each edit sends a copy of the query with one field changed. The parent owns the query, and
    /// the bar never keeps its own copy.
    /// </summary>
    private Task TypeAsync(string text) => QueryChanged.InvokeAsync(Query with { Text = text });

    private Task MatchCaseAsync(bool on) => QueryChanged.InvokeAsync(Query with { MatchCase = on });

    private Task RegexAsync(bool on) => QueryChanged.InvokeAsync(Query with { Regex = on });

    private Task ToggleFilterAsync() => FilteredChanged.InvokeAsync(!Filtered);

    private Task ToggleReplacingAsync() => ReplacingChanged.InvokeAsync(!Replacing);

    private Task ReplacementKeyAsync(KeyboardEventArgs key) => key.Key == "Enter" ? OnReplace.InvokeAsync() : Task.CompletedTask;

    /// <summary>
    /// Enter in the query field steps through matches. Shift reverses the direction, matching the
    /// keys listed on the step buttons.
    /// </summary>
    private Task FieldKeyAsync(KeyboardEventArgs key) => key?.Key == "Enter"
        ? key.ShiftKey ? OnPrevious.InvokeAsync() : OnNext.InvokeAsync()
        : Task.CompletedTask;

    /// <summary>
    /// Escape is checked before the step lookup, so it closes the bar even if the keyboard service
    /// maps it to a step.
    /// </summary>
    private Task KeyAsync(KeyboardEventArgs key) => (key.Key, Keys.OccurrenceStep(key)) switch
    {
        ("Escape", _) => OnClose.InvokeAsync(),
        (_, -1) => OnPrevious.InvokeAsync(),
        (_, 1) => OnNext.InvokeAsync(),
        _ => Task.CompletedTask,
    };
}
