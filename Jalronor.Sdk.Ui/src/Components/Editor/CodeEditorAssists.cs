namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>
/// Every switch is required, so creating one without all five fails to compile; as a record,
/// instances with equal switches compare equal, and changes need a copy made with `with`.
/// </summary>
internal sealed record CodeEditorAssists {
   /// <summary>
   /// Whether the document dropdown and its toolbar button are enabled. When <see langword="false"/>,
   /// host-provided documents are ignored and no document UI is rendered.
   /// </summary>
   public required bool Documents { get; init; }
   /// <summary>
   /// Whether the completion picker and code-completion keywords are enabled.
   /// </summary>
   public required bool Completes { get; init; }
   /// <summary>
   /// Whether the find and replace toggles and searchbox are enabled.
   /// </summary>
   public required bool Finds { get; init; }
   /// <summary>
   /// Whether the compare toolbar toggles and two-editor inline diff panel are enabled.
   /// </summary>
   public required bool Compares { get; init; }
   /// <summary>
   /// Whether the find and replace searchbox is enabled when find and replace are on. Ignored unless <see cref="Finds"/> is enabled.
   /// </summary>
   public required bool Replaces { get; init; }
}
