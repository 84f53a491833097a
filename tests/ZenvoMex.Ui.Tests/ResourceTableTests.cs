/*
 * Exercises the resource table and its two scale dialogs by rendering them with bUnit and catching
 * each callback in a local variable. Rows come from the Pod helper wrapped in TableRows, keyed on
 * each row's Key. The tests check several things: which header columns each UsageColumns value
 * produces, the sort and filter events, and hiding and restoring columns from the header context
 * menu. They also cover keyboard resizing, a row menu that closes while its action is still
 * pending, and the message shown when the metrics server is missing. Finally, they check the input
 * rules of the replicas and autoscaler dialogs.
 */
using System.ComponentModel;
using Bunit;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Ui.Components.Tables;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Tables;

namespace ZenvoMex.Ui.Tests;

public sealed class ResourceTableTests : UiContext
{
    /// <summary>
    /// Registered before any Render so that IExternalLinks resolves for the help of the table's
    /// dialogs.
    /// </summary>
    public ResourceTableTests() => Services.AddSingleton<IExternalLinks>(new NoBrowser());

    /// <summary>
    /// Builds a healthy pod row in "default" with the given CPU use and 64 MiB of memory. CreatedAt
    /// and Age are fixed because they are not asserted.
    /// </summary>
    static ResourceRowView Pod(string name, long millicores) => new()
    {
        Item = new ResourceSummaryView
        {
            Name = name, Namespace = "default", CreatedAt = DateTimeOffset.UnixEpoch,
            Age = new ResourceAgeView { Value = 3, Unit = AgeUnit.Days }, Health = ResourceHealth.Healthy,
        },
        Usage = new ResourceRowUsageView { CpuMillicores = millicores, MemoryBytes = 64L * 1024 * 1024 },
    };

    [Fact]
    public void The_table_sorts_filters_and_shows_the_usage_columns_of_its_kind()
    {
        TableSort? sorted = null;
        string? filtered = null;
        var rows = TableRows<ResourceRowView>.Of([Pod("web", 250), Pod("db", 1500)], row => row.Key);
        IRenderedComponent<ResourceTable> Table(UsageColumns usage) => Render<ResourceTable>(p => p
            .Add(t => t.Label, "Pods").Add(t => t.EmptyText, new LocalizedString("empty", "empty"))
            .Add(t => t.Rows, rows).Add(t => t.Total, 2).Add(t => t.UsageColumns, usage)
            .Add(t => t.SortChanged, sort => sorted = sort).Add(t => t.FilterChanged, filter => filtered = filter));
        string[] Columns(IRenderedComponent<ResourceTable> table) =>
            [.. table.FindAll(".sortable-header-button").Select(button => button.GetAttribute("data-column")!)];

        var pods = Table(UsageColumns.Pods);
        // Pods usage adds cpu, memory and their two share columns between status and age. None
        // keeps only name, status and age, and Nodes adds a pods column.
        Assert.Equal(["name", "status", "cpu", "memory", "cpu-share", "memory-share", "age"], Columns(pods));
        Assert.Equal(["name", "status", "age"], Columns(Table(UsageColumns.None)));
        Assert.Contains("pods", Columns(Table(UsageColumns.Nodes)));
        // The cpu cell of the first row shows web's 250 millicores.
        Assert.Contains("250", pods.Find(".resource-table-cpu").TextContent);

        pods.Find(".sortable-header-button[data-column=cpu]").Click();
        // One click on an unsorted column reports an ascending sort on that column through
        // SortChanged.
        Assert.Equal(ListSortDirection.Ascending, sorted!.DirectionOf("cpu"));

        pods.Find(".resource-table-toolbar input").Input("web");
        // The typed filter text goes out through FilterChanged as it was entered.
        Assert.Equal("web", filtered);
    }

    [Fact]
    public void A_column_is_hidden_from_the_header_menu_brought_back_and_resized_by_its_edge()
    {
        IReadOnlySet<string>? hidden = null;
        Jalronor.Sdk.Ui.Primitives.Tables.ColumnWidth? resized = null;
        var table = Render<ResourceTable>(p => p
            .Add(t => t.Label, "Pods").Add(t => t.EmptyText, new LocalizedString("empty", "empty")).Add(t => t.Table, "Pods")
            .Add(t => t.HiddenChanged, set => hidden = set).Add(t => t.OnResizeColumn, width => resized = width));
        // Picks the first menu entry whose trimmed text starts with the given words.
        void Choose(string line) => table.FindAll("[role=menu] [role]").First(each => each.TextContent.Trim().StartsWith(line)).Click();

        table.Find(".sortable-header-button[data-column=age]").ContextMenu();
        Choose("Hide Age");
        Assert.Equal(["age"], hidden!);
        // HiddenChanged only reports the new set. The column disappears once that set comes back
        // in through Hidden, which is why the table is rendered again with it.
        table.Render(p => p.Add(t => t.Hidden, hidden));
        Assert.Empty(table.FindAll(".sortable-header-button[data-column=age]"));
        table.Find(".sortable-header-button[data-column=name]").ContextMenu();
        Choose("Show All Columns");
        // "Show All Columns" reports an empty set.
        Assert.Empty(hidden!);

        table.Find(".table-cell-resize").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "ArrowRight", AltKey = true });
        // Alt+ArrowRight on the first resize handle resizes the name column.
        Assert.Equal("name", resized?.Column);
    }

    [Fact]
    public void A_row_menu_closes_once_an_item_is_chosen()
    {
        // The scale task stays pending until the end, so the menu is checked as closed while the
        // action is still running.
        var scaling = new TaskCompletionSource();
        var rows = TableRows<ResourceRowView>.Of([Pod("web", 250)], row => row.Key);
        var table = Render<ResourceTable>(p => p
            .Add(t => t.Label, "Deployments").Add(t => t.EmptyText, new LocalizedString("empty", "empty"))
            .Add(t => t.Rows, rows).Add(t => t.Total, 1)
            .Add(t => t.OnScale, (ResourceSummaryView _) => scaling.Task));

        // The row is found by its id, which ends in the row name.
        table.Find("[role=row][id$=web]").ContextMenu();
        table.FindAll("[role=menuitem]").Single(item => item.TextContent.Contains("Scale")).Click();
        Assert.Empty(table.FindAll("[role=menu]"));
        // Completing the task lets the pending OnScale call finish.
        scaling.SetResult();
    }

    [Fact]
    public void A_cluster_without_a_metrics_server_is_told_so_and_offered_its_guide()
    {
        var guided = false;
        var table = Render<ResourceTable>(p => p
            .Add(t => t.Label, "Pods").Add(t => t.EmptyText, new LocalizedString("empty", "empty")).Add(t => t.UsageColumns, UsageColumns.Pods)
            .Add(t => t.Usage, new ResourceUsageView { Availability = UsageAvailabilityKind.MetricsServerMissing })
            .Add(t => t.OnInstallMetricsServer, () => guided = true));

        // The message is exposed by its resource key in data-message, so the check does not depend
        // on localized text.
        Assert.Equal("ResourceTable_MetricsServerMissing", table.Find(".resource-table-usage").GetAttribute("data-message"));
        table.Find("[data-action=install-metrics-server]").Click();
        Assert.True(guided);
    }

    [Fact]
    public void The_scale_dialogs_refuse_a_wrong_count_and_send_a_right_one()
    {
        int? replicas = null;
        (int, int)? bounds = null;
        var scale = Render<ReplicasDialog>(p => p.Add(d => d.Name, "db").Add(d => d.Current, 1).Add(d => d.OnScale, count => replicas = count));
        scale.Find("input").Input("-1");
        scale.Find("[data-action=confirm]").Click();
        Assert.Equal("ReplicasDialog_Invalid", scale.Find(".replicas-dialog-field").GetAttribute("data-refusal"));
        // A count of -1 is refused with ReplicasDialog_Invalid on data-refusal, and OnScale is
        // never called.
        Assert.Null(replicas);

        var autoscaler = Render<AutoscalerDialog>(p => p.Add(d => d.Name, "web").Add(d => d.Least, 1).Add(d => d.Most, 2).Add(d => d.OnScale, range => bounds = range));
        autoscaler.FindAll("input")[0].Input("5");
        autoscaler.FindAll("input")[1].Input("3");
        // A least of 5 above a most of 3 leaves the confirm button disabled. The valid range 2 to
        // 6 is then sent as the pair (2, 6).
        Assert.True(autoscaler.Find("[data-action=confirm]").HasAttribute("disabled"));
        autoscaler.FindAll("input")[0].Input("2");
        autoscaler.FindAll("input")[1].Input("6");
        autoscaler.Find("[data-action=confirm]").Click();
        Assert.Equal((2, 6), bounds);
    }

    /// <summary>Stands in for the browser a dialog's help opens; the help is not pressed here.</summary>
    sealed class NoBrowser : IExternalLinks
    {
        public Task OpenAsync(Uri address, CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
