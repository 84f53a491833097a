using Jalronor.Sdk.Ui.Components.Feedback;
using ZenvoMex.Contracts.Clusters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Clusters;

/// <summary>
/// A banner saying that connecting to a context was refused, naming the context and, in its detail,
/// why - with the message the refusal carried where there is one.
/// </summary>
public sealed class ConnectionRefusalBanner : ComponentBase
{
    [Parameter, EditorRequired]
    public required string Context { get; set; }

    [Parameter, EditorRequired]
    public required ConnectionRefusal Refusal { get; set; }

    /// <summary>Laid beside the form instead of above the stack.</summary>
    [Parameter]
    public bool Inline { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject]
    private IStringLocalizer<ConnectionRefusalBanner> Text { get; set; } = default!;

    // What the refusal says happened; an unreachable cluster and a failed plugin carry their message.
    private string Detail =>
        Refusal.Kind switch
        {
            ConnectionRefusalKind.Incomplete => Text["ConnectionRefusalBanner_Incomplete"],
            ConnectionRefusalKind.Unknown => Text["ConnectionRefusalBanner_Unknown"],
            ConnectionRefusalKind.Unreachable => Text["ConnectionRefusalBanner_Unreachable", Refusal.Message ?? string.Empty],
            ConnectionRefusalKind.CredentialRefused => Text["ConnectionRefusalBanner_CredentialRefused"],
            ConnectionRefusalKind.PluginFailed => Text["ConnectionRefusalBanner_PluginFailed", Refusal.Message ?? string.Empty],
            _ => Text["ConnectionRefusalBanner_TimedOut"]
        };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Banner>(0);
        builder.AddComponentParameter(1, "Kind", BannerKind.Error);
        builder.AddComponentParameter(2, "Inline", Inline);
        builder.AddComponentParameter(3, "Text", Text["ConnectionRefusalBanner_Text", Context].Value);
        builder.AddComponentParameter(4, "Detail", Detail);
        builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.CloseComponent();
    }
}
