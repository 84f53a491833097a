namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>One thing a <see cref="Popup"/> draws: a header, a row, a project, a separator, a search box, a footer or a note.</summary>
public abstract record PopupCell;
