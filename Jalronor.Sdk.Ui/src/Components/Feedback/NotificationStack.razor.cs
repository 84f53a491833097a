using System.Runtime.CompilerServices;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Feedback;

/// <summary>A shell's column of every notification it owes the reader.</summary>
/// <remarks>
/// Only the newest <see cref="TheMostShown" /> notifications are drawn, and a band after
/// the newest of them reads how many are held back. When a notification goes, the client
/// module is told which remaining one followed it, so focus has somewhere to go.
/// </remarks>
public sealed class NotificationStack : ComponentBase, IAsyncDisposable
{
    /// <summary>The entire client companion, served from the library.</summary>
    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Feedback/NotificationStack.razor.js";

    /// <summary>How many notifications stack, before whatever is older is held.</summary>
    private const int TheMostShown = 3;

    private readonly string _id = $"notifications-{Guid.NewGuid():N}";

    /// <summary>What has been drawn, and how far it has been worked out that it fits.</summary>
    private readonly Dictionary<string, Drawn> _notifications = new(StringComparer.Ordinal);

    [Inject] private IJSRuntime Scripts { get; set; } = default!;

    [Inject] private IStringLocalizer<NotificationStack> Localized { get; set; } = default!;

    /// <summary>Every notification the shell owes, oldest first.</summary>
    [Parameter, EditorRequired] public required IReadOnlyList<NotificationItem> Items { get; set; }

    /// <summary>Reports that a notification's error was opened or closed.</summary>
    [Parameter] public EventCallback<NotificationExpansion> ExpandedChanged { get; set; }

    /// <summary>Reports that a notification's close control was used.</summary>
    [Parameter] public EventCallback<string?> OnClose { get; set; }

    /// <summary>
    /// Whether the stack shifts up to stand above a status bar the shell draws beneath.
    /// </summary>
    [Parameter] public bool AboveStatusBar { get; set; }

    /// <summary>
    /// Where focus goes when a notification that went has no successor to take it.
    /// </summary>
    [Parameter] public string? FocusFallback { get; set; }

    private IJSObjectReference? _module;
    private ElementReference _stack;

    /// <summary>The keys of the notifications as of the last render.</summary>
    private IReadOnlyList<string> _keys = Array.Empty<string>();

    /// <summary>How many notifications have been given an id, which numbers the next one.</summary>
    private int _drawnSoFar;

    /// <summary>Whether the component has been taken down.</summary>
    private bool _disposed;

    private string Classes
        => AboveStatusBar
            ? "notification-stack notification-stack-above-status-bar"
            : "notification-stack";

    /// <summary>What the stack draws, which is only ever the newest of the shell's owed notifications.</summary>
    private IReadOnlyList<NotificationItem> Shown
        => Items.Count <= TheMostShown
            ? Items
            : [.. Items.Skip(Items.Count - TheMostShown)];

    /// <summary>How many the stack is not drawing.</summary>
    private int Held => Items.Count - Shown.Count;

    /// <summary>The band's text for how many are held.</summary>
    private string Band
        => Held == 1
            ? Localized["NotificationStack_HeldOne"]
            : Localized["NotificationStack_Held", Held];

    public async ValueTask DisposeAsync()
    {
        // Set first, so an import still awaited in the first render sees it and releases its own
        // module.
        _disposed = true;

        try
        {
            if (_module is not null)
            {
                await _module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
        }
        finally
        {
            _module = null;
        }
    }

    protected override void OnParametersSet()
    {
        var shown = Shown;
        // Keys that are no longer shown are dropped, so a notification that falls back into the
        // held part is measured anew if it is shown again.
        var stale = _notifications.Keys
            .Except(shown.Select(item => item.Key), StringComparer.Ordinal)
            .ToArray();

        foreach (var key in stale)
        {
            _notifications.Remove(key);
        }

        foreach (var item in shown)
        {
            if (!_notifications.TryGetValue(item.Key, out var drawn))
            {
                // Ids are numbered once per key and never reused, so a notification that leaves
                // and returns gets a fresh id rather than one another element may still carry.
                _notifications[item.Key] = new Drawn { Id = $"{_id}-{_drawnSoFar++}" };
            }
            else if (drawn.Measured != Reading(item))
            {
                drawn.Forget();
            }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The keys of the previous render are kept so the successors of whatever went can be
        // worked out after this one.
        var before = _keys;
        // Every key is recorded, not only the shown ones, so a notification closed while held back
        // still finds a successor.
        _keys = [.. Items.Select(item => item.Key)];

        // The module is only imported on the first render; a later render without it, such as
        // after disposal, does nothing more.
        if (_module is null)
        {
            if (!firstRender)
            {
                return;
            }

            var module = await Scripts.InvokeAsync<IJSObjectReference>("import", TheModule);
            // Disposal may have happened while the import was awaited; the module is then released
            // at once instead of being kept.
            if (_disposed)
            {
                await module.DisposeAsync();
                return;
            }

            _module = module;
            await _module.InvokeVoidAsync("watch", _stack);
        }

        var successors = Successors(before, _keys);
        // The client is only called when something went, so focus is moved only on removal.
        if (successors.Count > 0)
        {
            await _module.InvokeVoidAsync("restore", _stack, successors, FocusFallback);
        }

        // Measuring runs after every render, but only notifications whose reading changed are
        // measured again.
        if (await MeasureAsync(_module))
        {
            StateHasChanged();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", Classes);
        builder.AddAttribute(2, "aria-label", Localized["NotificationStack_Label"].Value);
        builder.AddElementReferenceCapture(3, element => _stack = element);

        foreach (var item in Shown)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "notification-stack-item");
            // Keyed by notification so that when one goes, the others keep their elements and the
            // focus restored onto them.
            builder.SetKey(item.Key);
            builder.AddContent(6, Notification(item, _notifications[item.Key]));

            // The band sits inside the newest shown notification, and only while some are held;
            // with five owed, three are drawn and the band reads two.
            if (Held > 0)
            {
                var shown = Shown;
                if (ReferenceEquals(item, shown[shown.Count - 1]))
                {
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "notification-stack-band");
                    builder.AddContent(9, Band);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>One notification, with its text, its error, its actions and its controls.</summary>
    private RenderFragment Notification(NotificationItem item, Drawn drawn) => builder =>
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "notification");
        // Errors are announced assertively as alerts, every other kind politely as a status.
        builder.AddAttribute(12, "role", item.Kind == NotificationKind.Error ? "alert" : "status");
        builder.AddAttribute(13, "aria-labelledby", drawn.Id + "-title");
        builder.AddAttribute(14, "data-notification", item.Key);
        builder.AddElementReferenceCapture(15, element => drawn.Element = element);

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "notification-type");
        builder.OpenComponent<Icon>(18);
        builder.AddComponentParameter(19, "Name", Glyph(item.Kind));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "notification-text");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "notification-message");

        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "id", drawn.Id + "-title");
        builder.AddAttribute(26, "class", "notification-title");
        builder.AddContent(27, item.Title);
        builder.CloseElement();

        if (item.Text is not null)
        {
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "notification-body");
            builder.AddContent(30, item.Text);
            builder.CloseElement();
        }

        if (item.Error is not null)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "notification-failure");

            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "id", drawn.Id + "-error");
            builder.AddAttribute(35, "class", item.Expanded ? "notification-error" : "notification-error notification-error-collapsed");
            builder.AddContent(36, item.Error);
            builder.CloseElement();

            // The expand control only appears once the error has been measured to run past its
            // collapsed height.
            if (drawn.Overflows)
            {
                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "type", "button");
                builder.AddAttribute(39, "class", "notification-expand");
                builder.AddAttribute(40, "aria-expanded", item.Expanded ? "true" : "false");
                builder.AddAttribute(41, "aria-controls", drawn.Id + "-error");
                builder.AddAttribute(42, "aria-label", (item.Expanded ? Localized["NotificationStack_Collapse"] : Localized["NotificationStack_Expand"]).Value);
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => ExpandedChanged.InvokeAsync(new NotificationExpansion { Key = item.Key, Expanded = !item.Expanded })));
                builder.OpenComponent<Icon>(44);
                builder.AddComponentParameter(45, "Name", item.Expanded ? "general/chevronUp" : "general/chevronDown");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        if (item.Action is not null || item.Links.Count > 0)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "notification-actions");

            if (item.Action is { } action)
            {
                builder.OpenComponent<Button>(48);
                builder.AddComponentParameter(49, "Label", action.Label);
                builder.AddComponentParameter(50, "Disabled", action.Disabled);
                builder.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create(this, action.OnClick));
                builder.CloseComponent();
            }

            if (item.Links.Count > 0)
            {
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "notification-links");

                foreach (var link in drawn.InLine(item))
                {
                    builder.OpenComponent<Link>(54);
                    builder.AddComponentParameter(55, "Label", link.Label);
                    builder.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create(this, link.OnClick));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", drawn.Menu ? "notification-more notification-more-open" : "notification-more");

        // Nothing goes to the overflow until the links are measured, so before then every link is
        // drawn in line and no overflow control shows.
        if (drawn.InMore(item).Count > 0)
        {
            builder.OpenComponent<ToolbarButton>(59);
            builder.AddComponentParameter(60, "id", drawn.Id + "-more");
            builder.AddComponentParameter(61, "Icon", "general/moreVertical");
            builder.AddComponentParameter(62, "Label", Localized["NotificationStack_More"].Value);
            builder.AddComponentParameter(63, "Expanded", drawn.Menu);
            builder.AddComponentParameter(64, "TooltipPlacement", TooltipPlacement.BelowEnd);
            builder.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create(this, () => { drawn.Menu = !drawn.Menu; }));
            builder.CloseComponent();
        }

        builder.OpenComponent<ToolbarButton>(66);
        builder.AddComponentParameter(67, "data-close", "true");
        builder.AddComponentParameter(68, "Icon", "general/close");
        builder.AddComponentParameter(69, "Label", Localized["NotificationStack_Close"].Value);
        builder.AddComponentParameter(70, "TooltipPlacement", TooltipPlacement.BelowEnd);
        builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(item.Key)));
        builder.CloseComponent();

        builder.CloseElement();

        // The menu is also tested against the links it would carry, since a re-measure can leave
        // none while it is still open.
        if (drawn.Menu && drawn.InMore(item).Count > 0)
        {
            builder.OpenComponent<Popup>(72);
            builder.AddComponentParameter(73, "Cells", drawn.MenuOfMore(item));
            builder.AddComponentParameter(74, "Label", Localized["NotificationStack_More"].Value);
            builder.AddComponentParameter(75, "Origin", PopupOrigin.Beside(drawn.Id + "-more"));
            builder.AddComponentParameter(76, "OnChoose", EventCallback.Factory.Create<string>(this, key => drawn.ChooseAsync(item, key)));
            builder.AddComponentParameter(77, "OnClose", EventCallback.Factory.Create(this, () => { drawn.Menu = false; }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    };

    /// <summary>What each notification that went was followed by, among those that remain.</summary>
    private static Dictionary<string, string?> Successors(IReadOnlyList<string> before, IReadOnlyList<string> now)
    {
        var next = now.ToHashSet(StringComparer.Ordinal);
        var successors = new Dictionary<string, string?>(StringComparer.Ordinal);

        for (var at = 0; at < before.Count; at++)
        {
            if (!next.Contains(before[at]))
            {
                // The successor is the first later notification that remains; if none remains it
                // is null, and the client module then uses the fallback. With a, b, c before and
                // a, c now, b is followed by c.
                successors[before[at]] = before.Skip(at + 1).FirstOrDefault(next.Contains);
            }
        }

        return successors;
    }

    private static string Glyph(NotificationKind kind)
        => kind switch
        {
            NotificationKind.Success => "status/success",
            NotificationKind.Error => "status/error",
            NotificationKind.Info => "status/info",
            NotificationKind.Warning => "status/warning",
            _ => throw new InvalidOperationException($"The kind {kind} is not one a notification is drawn in."),
        };

    /// <summary>Everything a notification says at full width, which is what its fitting is measured against.</summary>
    private static string Reading(NotificationItem item)
        => string.Join('\u001f', new[] { item.Title, item.Text, item.Error, item.Action?.Label }
            .Concat(item.Links.Select(link => link.Label)));

    /// <summary>Measures every drawn notification whose reading changed, and reports whether it needs drawing again.</summary>
    private async Task<bool> MeasureAsync(IJSObjectReference module)
    {
        var changed = false;

        foreach (var item in Shown)
        {
            if (!_notifications.TryGetValue(item.Key, out var drawn) || drawn.Measured == Reading(item))
            {
                continue;
            }

            var measured = Reading(item);
            // Recorded before the measure is awaited, so a render that arrives meanwhile does not
            // measure the same reading twice, and a change in between is caught by comparing
            // against it afterwards.
            drawn.Measured = measured;

            var reading = await ModuleReadings.ReadAsync<NotificationMeasure>(
                module, "measure", ModuleJsonContext.Default.NotificationMeasure, drawn.Element);

            // The reading is asked for asynchronously, so by the time it returns the component may
            // be disposed or the notification's text may have changed and been forgotten. Only an
            // answer to the reading still recorded is applied.
            if (reading is null || _disposed || drawn.Measured != measured)
            {
                // What was asked was answered once the notification was not the one that
                // asked, or gone.
                continue;
            }

            // Clamped so a reading from the client can never split the links past either end; with
            // three links, a fit of 5 becomes 3 and a fit of -1 becomes 0.
            drawn.Fit = Math.Clamp(reading.Fit, 0, item.Links.Count);
            drawn.Overflows = reading.Overflows && item.Error is not null;
            // A redraw is only needed when the measure can change what is drawn, which is the
            // split of links or the expand control; a notification with neither gives no reason to
            // render again.
            changed |= item.Links.Count > 0 || drawn.Overflows;
        }

        return changed;
    }

    /// <summary>What a notification is worked out to fit, once it has widths to answer with.</summary>
    private sealed class Drawn
    {
        /// <summary>The prefix of the element ids the notification is drawn with.</summary>
        public required string Id { get; init; }

        /// <summary>The notification itself, once it has been drawn.</summary>
        public ElementReference Element { get; set; }

        /// <summary>
        /// The reading of the notification last measured. It is what
        /// <see cref="OnParametersSet" /> compares against.
        /// </summary>
        public string? Measured { get; set; }

        /// <summary>How many of its links fit in line, or <c>null</c> while it has not been measured.</summary>
        public int? Fit { get; set; }

        /// <summary>Whether its error goes further than two lines.</summary>
        public bool Overflows { get; set; }

        /// <summary>Whether the overflow's own selection is open beside it.</summary>
        public bool Menu { get; set; }

        /// <summary>
        /// Forgets what was worked out about the notification, with which the overflow's
        /// selection goes too.
        /// </summary>
        public void Forget()
        {
            Measured = null;
            Fit = null;
            Overflows = false;
            Menu = false;
        }

        /// <summary>The links that are drawn in line.</summary>
        public IReadOnlyList<NotificationLink> InLine(NotificationItem item)
            => Fit is int fit ? [.. item.Links.Take(fit)] : item.Links;

        /// <summary>The links that are carried by what the overflow opens.</summary>
        public IReadOnlyList<NotificationLink> InMore(NotificationItem item)
            => Fit is int fit ? [.. item.Links.Skip(fit)] : [];

        /// <summary>What the overflow opens, one line for each of its links.</summary>
        public IReadOnlyList<PopupCell> MenuOfMore(NotificationItem item)
        {
            return new List<PopupCell>(InMore(item)
                .Select((link, at) => new PopupLine { Key = at.ToString(System.Globalization.CultureInfo.InvariantCulture), Label = link.Label }));
        }

        /// <summary>Reports that one of the overflow's own links was chosen.</summary>
        public Task ChooseAsync(NotificationItem item, string? key)
        {
            var more = InMore(item);

            // A key that is not a plain non-negative number, or that no longer points at a link
            // because the fit changed, is ignored.
            return int.TryParse(key, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var at) && at < more.Count
                ? more[at].OnClick.InvokeAsync()
                : Task.CompletedTask;
        }
    }
}
