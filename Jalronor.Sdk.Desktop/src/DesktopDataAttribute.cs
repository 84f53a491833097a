namespace Jalronor.Sdk.Desktop;

/// <summary>
/// Marks a record the desktop keeps or hands between its parts as plain data: it is serialised,
/// compared by value and carries nothing of the machine it was made on.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class DesktopDataAttribute : Attribute;
