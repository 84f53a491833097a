using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Contracts.Clusters;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Shell;

/// <summary>Open list of cluster contexts, with the option to close cluster.</summary>
public sealed partial class ClusterPopup
{
    /// <summary>
    /// Keys share one namespace: contexts carry the prefix, so a context literally named "close"
    /// still gets key "context:close" and never matches this.
    /// </summary>
    private const String TheClosing = "close";
    private const String AContext = "context:";

    /// <summary>Active cluster, marked in the list.</summary>
    [Parameter, EditorRequired]
    public required String Name { get; set; }

    /// <summary>Cluster contexts to show.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<ClusterContextView> Contexts { get; set; }

    /// <summary>Where the popup appears.</summary>
    [Parameter, EditorRequired]
    public required PopupOrigin Origin { get; set; }

    // Search. Starts empty every time popup opens.
    private String _search = String.Empty;

    /// <summary>
    /// Header, placeholder and close labels come from resources keyed by the strings used in Cells.
    /// </summary>
    [Inject]
    private IStringLocalizer<ClusterPopup> Text { get; set; } = default!;

    /// <summary>Chooses the active cluster context. Parameter is context name.</summary>
    [Parameter]
    public EventCallback<String> OnChoose { get; set; }

    /// <summary>Closes cluster.</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Closes popup without choosing anything.
    /// </summary>
    [Parameter]
    public EventCallback OnDismiss { get; set; }

    // Cells.
    private IReadOnlyList<PopupCell> Cells =>
        [
            // Header.
            new PopupHeader { Text = Text["ClusterPopup_Header"] },

            // Search.
            new PopupSearch { Placeholder = Text["ClusterPopup_Search"] },

            // Contexts to show.
            .. Contexts
                .Where(
                    context => String.IsNullOrEmpty(_search) ||
                        context.Name.Contains(_search, StringComparison.OrdinalIgnoreCase))
                .Select(
                    context => new PopupProject
                    {
                        Key = AContext + context.Name,
                        Label = context.Name,
                        Initials = context.Initials,
                        Color = Enum.Parse<ProjectColor>(context.Colour.ToString()),
                        Checked = context.Name == Name
                    }),

            // Gap between contexts to switch to and closing.
            new PopupSeparator(),

            // Closing.
            new PopupLine { Key = TheClosing, Label = Text["ClusterPopup_Close"] }
        ];

    /// <summary>
    /// Cells is recomputed on each render, so storing the text is enough to refilter; matching
    /// ignores case.
    /// </summary>
    private void Search(String search)
    {
        _search = search;
    }

    // User chooses a line of popup.
    // Parameter is key of chosen cell;
    // a cluster context has its name with a prefix as key - pass it on without the prefix,
    // to ease parent's work.
    private Task ChooseAsync(String key)
    {
        // Any key other than the closing key is assumed to be a context key, so it must start with
        // the prefix or the slice below returns a wrong name.
        if (key == TheClosing)
        {
            return OnClose.InvokeAsync();
        }

        // Sliced context prefix before firing event.
        return OnChoose.InvokeAsync(key[AContext.Length..]);
    }
}
