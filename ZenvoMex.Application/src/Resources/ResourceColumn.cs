using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>The columns one resource's table carries (<c>MAIN.md</c> "Required Data")</summary>
public enum ResourceColumn
{
    /// <summary>
    /// Members take implicit values in declaration order, so inserting a member shifts the number
    /// of every member after it.
    /// </summary>
    Name,
    Namespace,
    Status,
    Age,

    /// <summary>CPU usage, in cores (<c>MAIN.md</c> "Required Data")</summary>
    Cpu,

    /// <summary>Memory usage, in bytes (<c>MAIN.md</c> "Required Data")</summary>
    Memory,

    /// <summary>CPU used by this node relative to all the cluster's nodes, 0 to 1, with the total it is relative to (<c>MAIN.md</c> "Required Data")</summary>
    CpuShare,

    /// <summary>Memory used by this node relative to all the cluster's nodes, 0 to 1, with the total it is relative to (<c>MAIN.md</c> "Required Data")</summary>
    MemoryShare,

    /// <summary>Running pods (<c>MAIN.md</c> "Required Data")</summary>
    Pods,
}
