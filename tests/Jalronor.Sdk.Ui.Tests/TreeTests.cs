/*
 * Drives a tree by keyboard and checks how ArrowUp and ArrowDown move over visible rows, and how
 * ArrowRight and ArrowLeft open, enter, leave and close a branch. Press sends each key to the tree
 * element and renders again with the reported expansion and selection, since the tree only reports
 * changes.
 */
using Bunit;
using Jalronor.Sdk.Ui.Components.Trees;

namespace Jalronor.Sdk.Ui.Tests;

public sealed class TreeTests : KitContext
{
    /// <summary>
    /// Pods is the only branch and starts closed, so two rows are visible at first.
    /// </summary>
    static readonly TreeItem[] Items =
    [
        new() { Key = "pods", Label = "Pods", Children = [new() { Key = "web", Label = "web" }, new() { Key = "db", Label = "db" }] },
        new() { Key = "nodes", Label = "Nodes" },
    ];

    [Fact]
    public void Arrows_move_the_selection_over_the_open_rows_and_open_and_close_branches()
    {
        IReadOnlySet<string> expanded = new HashSet<string>();
        string? selected = "pods";
        var tree = Render<Tree>(p => p
            .Add(t => t.Label, "Resources").Add(t => t.Items, Items)
            .Add(t => t.Expanded, expanded).Add(t => t.ExpandedChanged, set => expanded = set)
            .Add(t => t.Selected, selected).Add(t => t.SelectedChanged, key => selected = key));
        void Press(string key)
        {
            tree.Find("[role=tree]").KeyDown(key);
            tree.Render(p => p.Add(t => t.Expanded, expanded).Add(t => t.Selected, selected));
        }

        Assert.Equal(2, tree.FindAll("[role=treeitem]").Count);
        Press("ArrowDown");
        Assert.Equal("nodes", selected);
        Press("ArrowUp");
        // On a closed branch ArrowRight opens it and adds its two children, giving four rows,
        // while the selection stays on pods.
        Press("ArrowRight");
        Assert.Contains("pods", expanded);
        Assert.Equal(4, tree.FindAll("[role=treeitem]").Count);
        Assert.Equal("true", tree.FindAll("[role=treeitem]")[0].GetAttribute("aria-expanded"));
        // On a branch that is already open, ArrowRight moves to its first child.
        Press("ArrowRight");
        Assert.Equal("web", selected);
        Press("ArrowDown");
        Assert.Equal("db", selected);
        // On a leaf, ArrowLeft moves to the parent row.
        Press("ArrowLeft");
        Assert.Equal("pods", selected);
        // On an open branch, ArrowLeft closes it and hides its children again.
        Press("ArrowLeft");
        Assert.DoesNotContain("pods", expanded);
        Assert.Equal(2, tree.FindAll("[role=treeitem]").Count);
    }
}
