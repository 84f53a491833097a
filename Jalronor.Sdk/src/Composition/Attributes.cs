namespace Jalronor.Sdk.Composition;

/// <summary>Marks a query record.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class QueryAttribute : Attribute;

/// <summary>Marks a command that changes what a project (a cluster) keeps.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ProjectCommandAttribute : Attribute;
