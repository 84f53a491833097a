using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using ZenvoMex.Contracts.Clusters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Clusters;

/// <summary>
/// A cluster in the list, shown by its initials and colour, its name, and where it points. Selected
/// by a click and opened on a double-click; the right button opens the list's menu when it offers one.
/// An incomplete cluster is marked with a warning, a current one with a hint, and one being connected
/// to with a spinner.
/// </summary>
public sealed class ClusterListItem : ComponentBase
{
    [Parameter, EditorRequired]
    public required ClusterContextView Context { get; set; }

    [Parameter, EditorRequired]
    public required string Id { get; set; }

    [Parameter]
    public bool Selected { get; set; }

    [Parameter]
    public EventCallback OnSelect { get; set; }

    /// <summary>
    /// On while the cluster is being connected to: the item is marked busy and shows a spinner in
    /// place of the hint that it is the current one.
    /// </summary>
    [Parameter]
    public bool Connecting { get; set; }

    [Parameter]
    public EventCallback OnOpen { get; set; }

    /// <summary>The context menu the list offers on the right button of the mouse, where it is.</summary>
    [Parameter]
    public EventCallback<MouseEventArgs> OnMenu { get; set; }

    [Inject]
    private IStringLocalizer<ClusterListItem> Text { get; set; } = default!;

    // The cluster's colour as the icon's own enum, matched by the member's name.
    private ProjectColor Colour => Enum.Parse<ProjectColor>(Context.Colour.ToString());

    // The line under the name: the cluster with what is missing from it when it is incomplete, with
    // its server when that is known, or the cluster alone.
    private string Where =>
        Context.Reason switch
        {
            IncompleteReason { Kind: IncompleteReasonKind.Cluster } reason =>
                Text["ClusterListItem_Path", Context.Cluster, Text["ClusterListItem_MissingCluster", reason.Name].Value],
            IncompleteReason reason =>
                Text["ClusterListItem_Path", Context.Cluster, Text["ClusterListItem_MissingUser", reason.Name].Value],
            null when Context.Server != null => Text["ClusterListItem_Path", Context.Cluster, Context.Server],
            null => Context.Cluster
        };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "class", "cluster-list-item " + (Selected ? "cluster-list-item-selected" : null));
        builder.AddAttribute(3, "role", "option");
        builder.AddAttribute(4, "aria-selected", Selected ? "true" : "false");
        builder.AddAttribute(5, "aria-busy", Connecting ? "true" : null);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelect));
        builder.AddAttribute(7, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpen));
        builder.AddAttribute(8, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, OnMenu));
        builder.AddEventPreventDefaultAttribute(9, "oncontextmenu", OnMenu.HasDelegate);
        builder.AddAttribute(10, "b-ilxs5i13p0");

        builder.OpenComponent<ProjectIcon>(11);
        builder.AddComponentParameter(12, "Initials", Context.Initials);
        builder.AddComponentParameter(13, "Color", Colour);
        builder.CloseComponent();
        builder.AddMarkupContent(14, "\n    ");

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "cluster-list-item-lines");
        builder.AddAttribute(17, "b-ilxs5i13p0");

        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "cluster-list-item-name");
        builder.AddAttribute(20, "b-ilxs5i13p0");
        builder.AddContent(21, Context.Name);
        builder.CloseElement();
        builder.AddMarkupContent(22, "\n        ");

        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "cluster-list-item-path");
        builder.AddAttribute(25, "b-ilxs5i13p0");
        if (Context.IsIncomplete)
        {
            builder.OpenComponent<Icon>(26);
            builder.AddComponentParameter(27, "Name", "status/warning");
            builder.CloseComponent();
        }
        builder.AddContent(28, Where);
        builder.CloseElement();

        builder.CloseElement();

        if (Connecting)
        {
            builder.OpenComponent<Loader>(29);
            builder.CloseComponent();
        }
        else if (Context.IsCurrent)
        {
            builder.OpenComponent<Hint>(30);
            builder.AddComponentParameter(31, "Text", Text["ClusterListItem_Current"].Value);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
