namespace ZenvoMex.Ui.Components.Tables;

/// <summary>Which part of a resource the table's copy menu copies.</summary>
public enum CopiedPart
{
    /// <summary>The resource's name.</summary>
    Name,

    /// <summary>The name with its namespace in front: "namespace/name".</summary>
    NamespacedName,

    /// <summary>The resource's manifest.</summary>
    Yaml,
}
