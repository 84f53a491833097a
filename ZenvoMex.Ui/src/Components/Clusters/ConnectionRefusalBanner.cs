using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Connections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Clusters;

/// <summary>
/// A banner saying that connecting to a context was refused, under the title it is given and, in its
/// detail, why - with the message the refusal carried where there is one.
/// </summary>
public sealed class ConnectionRefusalBanner : ComponentBase
{
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    [Parameter, EditorRequired]
    public required ConnectionRefusal Refusal { get; set; }

    /// <summary>The text of an app's own refusal code, null for a code it has no text for.</summary>
    [Parameter]
    public Func<string, string?>? OtherText { get; set; }

    /// <summary>Laid beside the form instead of above the stack.</summary>
    [Parameter]
    public bool Inline { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject]
    private IStringLocalizer<ConnectionRefusalBanner> Text { get; set; } = default!;

    // What the refusal says happened; an unreachable cluster and a failed plugin carry their message.
    private string Detail =>
        Refusal.Reason switch
        {
            ConnectionRefusalReason.Other => Refusal.Code switch
            {
                nameof(RefusalCode.IncompleteContext) => Text["ConnectionRefusalBanner_Incomplete"],
                nameof(RefusalCode.UnknownContext) => Text["ConnectionRefusalBanner_Unknown"],
                nameof(RefusalCode.CredentialPluginFailed) => Text["ConnectionRefusalBanner_PluginFailed", Refusal.Detail ?? string.Empty],
                { } code when OtherText?.Invoke(code) is { } other => other,
                _ => Refusal.Detail ?? Refusal.Code ?? string.Empty,
            },
            ConnectionRefusalReason.ConnectionFailed => Text["ConnectionRefusalBanner_Unreachable", Refusal.Detail ?? string.Empty],
            ConnectionRefusalReason.SecretRejected => Text["ConnectionRefusalBanner_CredentialRefused"],
            _ => Text["ConnectionRefusalBanner_TimedOut"]
        };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Banner>(0);
        builder.AddComponentParameter(1, "Kind", BannerKind.Error);
        builder.AddComponentParameter(2, "Inline", Inline);
        builder.AddComponentParameter(3, "Text", Title);
        builder.AddComponentParameter(4, "Detail", Detail);
        builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.CloseComponent();
    }
}
