namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>The tone a drawn thing (a chart mark, a lane item, a graph node) is coloured in.</summary>
public enum StatusTone
{
    /// <summary>Neither good nor bad.</summary>
    Neutral,

    /// <summary>A fact worth telling.</summary>
    Info,

    /// <summary>All is well.</summary>
    Success,

    /// <summary>Something the reader should look at.</summary>
    Warning,

    /// <summary>Something went wrong.</summary>
    Error,

    /// <summary>Something is failing and needs acting on.</summary>
    Danger,

    /// <summary>An ending that went badly, told more quietly than an error.</summary>
    Negative,
}
