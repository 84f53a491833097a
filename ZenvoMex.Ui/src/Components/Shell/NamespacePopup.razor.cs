using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Shell;

/// <summary>Open list of namespaces, with search.</summary>
public sealed partial class NamespacePopup
{
    /// <summary>
    /// No namespace key can equal this, since every namespace key carries the prefix below.
    /// </summary>
    private const String TheAll = "all";
    private const String ANamespace = "namespace:";

    /// <summary>Where the popup appears.</summary>
    [Parameter, EditorRequired]
    public required PopupOrigin Origin { get; set; }

    /// <summary>Namespaces to show.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<String> Namespaces { get; set; }

    /// <summary>Selected namespace, highlighted. Null is "All namespaces".</summary>
    [Parameter]
    public String? Selected { get; set; }

    /// <summary>Whether app works on partial namespace scope.</summary>
    [Parameter]
    public Boolean Partial { get; set; }

    // Search. Starts empty every time popup opens.
    private String _search = String.Empty;

    [Inject]
    private IStringLocalizer<NamespacePopup> Text { get; set; } = default!;

    /// <summary>
    /// Chooses namespace.
    /// Parameter is name of chosen namespace. Null is "All namespaces".
    /// </summary>
    [Parameter]
    public EventCallback<String?> OnChoose { get; set; }

    /// <summary>
    /// Closes popup without choosing a namespace.
    /// </summary>
    [Parameter]
    public EventCallback OnDismiss { get; set; }

    // Cells.
    private IReadOnlyList<PopupCell> Cells
    {
        // Order is search box, then "All" and a separator only while unfiltered, then matching
        // namespaces, then the partial-scope footer. With an empty search and no namespaces, "All"
        // shows without a separator.
        get
        {
            // Namespaces matching the search.
            var lines = Namespaces
                .Where(
                    name => String.IsNullOrEmpty(_search) ||
                        name.Contains(_search, StringComparison.OrdinalIgnoreCase))
                .Select(
                    name => new PopupLine
                    {
                        Key = ANamespace + name,
                        Label = name,
                        Checked = name == Selected
                    })
                .ToList();

            // Standard list of cells.
            List<PopupCell> cells =
                [
                    // Search.
                    new PopupSearch { Placeholder = Text["NamespacePopup_Search"] },

                    // "All" if not filtering; gap if "All" and more namespaces.
                    .. String.IsNullOrEmpty(_search) ?
                        new PopupCell[] { new PopupLine { Key = TheAll, Label = Text["NamespacePopup_All"], Checked = Selected is null } } :
                        [],

                    .. String.IsNullOrEmpty(_search) && lines.Count > 0 ?
                        new PopupCell[] { new PopupSeparator() } :
                        []
                ];

            foreach (var line in lines)
            {
                cells.Add(line);
            }

            // The footer shows whenever Partial is set, even if the search matches nothing.
            cells.AddRange(Partial ? new PopupCell[] { new PopupFooter { Text = Text["NamespacePopup_Partial"] } } : []);

            return cells;
        }
    }

    private void Search(String search)
    {
        _search = search;
    }

    // User chooses a line of popup.
    // Parameter is key of chosen.
    // Namespace cells all have keys with "namespace:NSNAME" format;
    // the prefix is stripped before firing the event.
    private Task ChooseAsync(String key)
    {
        // For example "namespace:default" loses its first 10 characters and gives "default"; the
        // "all" key becomes null.
        return OnChoose.InvokeAsync(key == TheAll ? null : key[ANamespace.Length..]);
    }
}
