namespace ZenvoMex.Ui.Components.Tables;

/// <summary>Which usage columns the table shows: none, a pod's or a node's.</summary>
public enum UsageColumns
{
    /// <summary>The kind has no measured usage.</summary>
    None,

    /// <summary>Pods: CPU and memory use, and their share of the requests.</summary>
    Pods,

    /// <summary>Nodes: CPU and memory use, and their share of what the node can hold.</summary>
    Nodes,
}
