using System.ComponentModel;
using Bunit;
using Jalronor.Sdk.Ui.Components.Tables;
using Microsoft.Extensions.Localization;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Tables;

namespace ZenvoMex.Ui.Tests;

public sealed class ResourceTableTests : UiContext
{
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
        Assert.Equal(["name", "status", "cpu", "memory", "cpu-share", "memory-share", "age"], Columns(pods));
        Assert.Equal(["name", "status", "age"], Columns(Table(UsageColumns.None)));
        Assert.Contains("pods", Columns(Table(UsageColumns.Nodes)));
        Assert.Contains("250", pods.Find(".resource-table-cpu").TextContent);

        pods.Find(".sortable-header-button[data-column=cpu]").Click();
        Assert.Equal(ListSortDirection.Ascending, sorted!.DirectionOf("cpu"));

        pods.Find(".resource-table-toolbar input").Input("web");
        Assert.Equal("web", filtered);
    }
}
