/*
 * Checks two kinds of state that a desktop start reads back: tool window layouts per scope, and
 * editor sessions stored as JSON. A scope with no saved layout takes the earlier layout if it has
 * one, and otherwise the declared defaults. Once a layout is saved it is what the scope reads. A
 * session of abstract tabs is serialized and read back, and each tab must come back as its own
 * concrete type.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Sessions;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Tests;

/// <summary>
/// Tabs are told apart by Key, and a group names its active tab by that key, as "search:pods"
/// below.
/// </summary>
public abstract record PageTab : IEditorSessionTab
{
    public abstract string Key { get; }
}

public sealed record FileTab(string Path) : PageTab
{
    public override string Key => "file:" + Path;
}

public sealed record SearchTab(string Text, bool Whole) : PageTab
{
    /// <summary>
    /// Whole is not part of the key, so two searches with the same text share one key.
    /// </summary>
    public override string Key => "search:" + Text;
}

public sealed class LayoutAndSessionTests
{
    /// <summary>An earlier version's layout of scope "prod": the logs at the bottom, 300 high.</summary>
    sealed class EarlierLayout : IEarlierWindowLayout
    {
        /// <summary>
        /// Builds on the declared defaults, so only "prod" differs from them: its logs window sits
        /// at the bottom, 300 high.
        /// </summary>
        public ValueTask<WindowArrangements?> ReadAsync(WindowArrangement declared, CancellationToken cancellationToken) =>
            ValueTask.FromResult<WindowArrangements?>(WindowArrangements.Of(declared, new Dictionary<string, WindowArrangement>
            {
                ["prod"] = declared.MovedTo("logs", ToolWindowSide.Bottom, 0).Resized("logs", 300),
            }));
    }

    /// <summary>
    /// The declared defaults put logs on the right at 268, which lets the test tell a scope that
    /// took the earlier layout from one that did not.
    /// </summary>
    static void Layout(IServiceCollection services) =>
        services.AddSingleton<IEarlierWindowLayout, EarlierLayout>().AddDesktopWindowLayout(defaults => defaults
            .ToolWindow("resources", new ToolWindowPosition { Side = ToolWindowSide.Left, Size = 280, IsOpen = true })
            .ToolWindow("logs", new ToolWindowPosition { Side = ToolWindowSide.Right, Size = 268 }));

    [Fact]
    public async Task A_scope_first_takes_its_earlier_layout_then_what_was_saved()
    {
        var folder = Desktop.NewFolder();
        await using var desktop = Desktop.Start(folder, Layout);
        await using var scope = desktop.CreateAsyncScope();
        var dispatcher = scope.ServiceProvider.GetRequiredService<IDispatcher>();

        var earlier = await dispatcher.QueryAsync(new GetWindowArrangement("prod"));
        Assert.Equal(ToolWindowSide.Bottom, earlier.PositionOf("logs")!.Side);
        Assert.Equal(300, earlier.PositionOf("logs")!.Size);
        // "dev" has no earlier layout, so it keeps the declared right side.
        Assert.Equal(ToolWindowSide.Right, (await dispatcher.QueryAsync(new GetWindowArrangement("dev"))).PositionOf("logs")!.Side);

        // Changes both a window and a column, then saves, so the read-back must return the saved
        // arrangement rather than the earlier one.
        var changed = earlier.Opened("logs").WithColumnHidden("Pod", "Age", true);
        await dispatcher.SendAsync(new SaveWindowArrangement("prod", changed));
        Assert.Equal(changed, await dispatcher.QueryAsync(new GetWindowArrangement("prod")));
    }

    [Fact]
    public void An_editor_session_reads_back_with_each_tab_of_its_own_type()
    {
        // The converter factory handles the session's abstract tab type; the reflection resolver
        // serves the records inside it.
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver(),
            Converters = { new EditorSessionJsonConverterFactory() },
        };
        // The first group's active key matches its SearchTab, the second group has none, and focus
        // is on the second group (index 1).
        var session = EditorSession<PageTab>.Of(
            [EditorTabGroup<PageTab>.Of([new FileTab("a.yaml"), new SearchTab("pods", true)], "search:pods"),
             EditorTabGroup<PageTab>.Of([new FileTab("b.yaml")], null)],
            focusedGroup: 1, orientation: EditorSplitOrientation.Down, toolWindowOpen: false);

        var read = JsonSerializer.Deserialize<EditorSession<PageTab>>(JsonSerializer.Serialize(session, options), options)!;

        Assert.Equal(session, read);
        // Equality alone would not show the concrete type, so the tab's type is checked directly.
        Assert.IsType<SearchTab>(read.Groups[0].Tabs[1]);
    }
}
