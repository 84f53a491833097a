using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Terminals;

/// <summary>
/// A terminal drawn in the browser by the component's script module. <see cref="OnInput"/>
/// fires with the data the user typed, as the browser-side terminal encoded it.
/// </summary>
/// <remarks>
/// Output flows the other way through <see cref="Feed"/>: the component subscribes, drains
/// whatever the feed holds, and writes it to the screen.
/// </remarks>
public sealed partial class Terminal : ComponentBase, IAsyncDisposable
{
    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Terminals/Terminal.razor.js";

    /// <summary>Lines of scrollback kept for mouse-wheel and page over a live stream.</summary>
    public const int Scrollback = 5000;

    private ElementReference _host;
    private IJSObjectReference? _module;
    private DotNetObjectReference<Terminal>? _self;
    private TerminalFeed? _listened;
    private long _written;
    private bool _writing;
    private bool _disposed;

    /// <summary>What the remote program has printed.</summary>
    [Parameter, EditorRequired]
    public required TerminalFeed Feed { get; set; }

    /// <summary>Announced by the screen reader, and named so assistive tech can find the terminal.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>Every key accepted by the widget, as the data it should be sent - already encoded.</summary>
    [Parameter]
    public EventCallback<string> OnInput { get; set; }

    /// <summary>The screen changed size, which is also when the PTY's own must follow.</summary>
    [Parameter]
    public EventCallback<TerminalSize> OnResize { get; set; }

    [Inject]
    private IJSRuntime Scripts { get; set; } = null!;

    [Inject]
    private Keyboard Keys { get; set; } = null!;

    [JSInvokable]
    public Task Typed(string data) => OnInput.InvokeAsync(data);

    [JSInvokable]
    public Task Resized(int columns, int rows)
        => OnResize.InvokeAsync(new TerminalSize { Columns = columns, Rows = rows });

    /// <summary>Move keyboard focus into the terminal, ready to type.</summary>
    public async Task FocusAsync()
    {
        if (_module is not null)
        {
            await _module.InvokeVoidAsync("focus", _host);
        }
    }

    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        // Unsubscribing first stops appends from starting new writes during teardown.
        Listen(null);

        if (_module is not null)
        {
            try
            {
                await _module.InvokeVoidAsync("dispose", _host);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // The circuit is already gone; there is nothing left to tear down.
            }

            _module = null;
        }

        // The .NET reference is released last, after the script has been told to dispose, so that
        // no callback comes in on a released reference.
        _self?.Dispose();
        _self = null;
    }

    protected override void OnParametersSet()
    {
        // A new feed has its own chunk numbering, so the cursor restarts at zero and the whole
        // kept buffer is written.
        if (_module is not null && !ReferenceEquals(_listened, Feed))
        {
            _written = 0;
            Listen(Feed);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            var module = await Scripts.InvokeAsync<IJSObjectReference>("import", TheModule);
            // Disposal can run while the import is awaited; the module is released here so no
            // script is mounted for a component that is already gone.
            if (_disposed)
            {
                await module.DisposeAsync();

                return;
            }

            _module = module;
            _self = DotNetObjectReference.Create(this);

            await _module.InvokeVoidAsync("mount", _host, _self, Label, Keys.IsMac, Scrollback);

            // Subscribing only after mount means no write reaches the browser before the script
            // side exists.
            Listen(Feed);
        }

        await WriteAsync();
    }

    private void Listen(TerminalFeed? feed)
    {
        if (_listened is not null)
        {
            _listened.Appended -= Appended;
        }

        _listened = feed;

        if (feed is not null)
        {
            feed.Appended += Appended;
        }
    }

    /// <summary>
    /// Feed events can be raised from any thread, so the write is moved onto the renderer's
    /// dispatcher, where _writing and _written are only read and set.
    /// </summary>
    private void Appended() => _ = InvokeAsync(WriteAsync);

    /// <summary>
    /// Write everything the feed still has that the screen has not seen - one call into the
    /// browser, however many chunks arrived. Runs once at a time, because two in flight
    /// would write the same bytes twice.
    /// </summary>
    private async Task WriteAsync()
    {
        if (_module is null || _listened is null || _writing)
        {
            return;
        }

        _writing = true;

        try
        {
            // Loop again rather than return, because chunks appended during the await were turned
            // away by the _writing flag and would otherwise wait for the next append.
            while (!_disposed)
            {
                // Since returns every kept chunk past the cursor in one array, so however many
                // appends landed while the last write was awaiting, this loop makes one browser
                // call for them.
                var feed = _listened;
                var (bytes, upTo) = feed.Since(_written);
                if (bytes.Length <= 0)
                {
                    break;
                }

                await _module.InvokeVoidAsync("write", _host, bytes);

                // The cursor moves only after the browser call returns, so if the circuit drops
                // mid-write, those bytes still count as unseen.
                if (ReferenceEquals(feed, _listened))
                {
                    _written = upTo;
                }
            }
        }
        catch (JSDisconnectedException)
        {
            // Nothing to paint into anymore - the circuit went first.
        }
        finally
        {
            _writing = false;
        }
    }
}
