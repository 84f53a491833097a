namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// Documentation for a manifest value type used by explanations and completion responses.
/// </summary>
public enum ManifestValueType
{
    /// <summary>
    /// A boolean true or false value.
    /// </summary>
    Boolean,

    /// <summary>
    /// A signed or unsigned integer value.
    /// </summary>
    Integer,

    /// <summary>
    /// A decimal number value.
    /// </summary>
    Number,

    /// <summary>
    /// A textual string value.
    /// </summary>
    String,

    /// <summary>
    /// A single value selected from an allowed set.
    /// </summary>
    Enum,

    /// <summary>
    /// An ordered list of values.
    /// </summary>
    Array,

    /// <summary>
    /// A keyed object whose shape depends on the enclosing field.
    /// </summary>
    Object,

    /// <summary>
    /// The value type could not be determined.
    /// </summary>
    Unknown,

    /// <summary>
    /// A whole number or a string, such as a port given by number or by name.
    /// </summary>
    IntegerOrString,
}

/// <summary>
/// One complete manifest field path and value documentation entry.
/// </summary>
public sealed record ManifestFieldDocumentation
{
    /// <summary>
    /// Gets the complete slash-delimited manifest field path.
    /// </summary>
    public required string Path { get; init; }

    /// <summary>
    /// Gets the documented value type when it is known.
    /// </summary>
    public ManifestValueType? Type { get; init; }

    /// <summary>
    /// Gets a value indicating whether the field is required.
    /// </summary>
    public bool Required { get; init; }

    /// <summary>
    /// Gets the documentation text for the field.
    /// </summary>
    public string? Description { get; init; }
}

/// <summary>
/// The semantic kind of manifest completion context.
/// </summary>
public enum ManifestCompletionKind
{
    /// <summary>
    /// A field key can be inserted at the cursor.
    /// </summary>
    Field,

    /// <summary>
    /// A value can be inserted at the cursor.
    /// </summary>
    Value,
}

/// <summary>
/// One context-aware completion option for the manifest at a cursor position.
/// </summary>
public sealed record ManifestCompletionOption
{
    /// <summary>
    /// Gets the short user-visible option label.
    /// </summary>
    public required string Text { get; init; }

    /// <summary>
    /// Gets the exact text inserted when the option is accepted.
    /// </summary>
    public required string Insert { get; init; }

    /// <summary>
    /// Gets the semantic context kind of the completion option.
    /// </summary>
    public required ManifestCompletionKind Kind { get; init; }

    /// <summary>
    /// Gets the documented value type for value completions when it is known.
    /// </summary>
    public ManifestValueType? Type { get; init; }
}

/// <summary>
/// The completion options and cursor location returned by the desktop manifest model.
/// </summary>
public sealed record ManifestCompletion
{
    /// <summary>
    /// Gets the one-based cursor line used to prepare the completion.
    /// </summary>
    public required int Line { get; init; }

    /// <summary>
    /// Gets the one-based cursor column used to prepare the completion.
    /// </summary>
    public required int Column { get; init; }

    /// <summary>
    /// Gets the offered completion options.
    /// </summary>
    public required IReadOnlyList<ManifestCompletionOption> Options { get; init; }
}

/// <summary>
/// An existing resource document that had a manifest assignment applied.
/// </summary>
public sealed record ManifestDocumentApplication
{
    /// <summary>
    /// Gets the one-based position of the document in the current workspace snapshot.
    /// </summary>
    public required int Number { get; init; }

    /// <summary>
    /// Gets the one-based line changed inside the document.
    /// </summary>
    public required int Line { get; init; }

    /// <summary>
    /// Gets the character length of the changed line.
    /// </summary>
    public int LineLength { get; init; }

    /// <summary>
    /// Gets the optional value-kind token of the changed manifest line.
    /// </summary>
    public string? Kind { get; init; }

    /// <summary>
    /// Gets the optional value-name token of the changed manifest line.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// Gets the exact desktop-host-owned application of the resource apply service.
    /// </summary>
    public required ResourceApplication Application { get; init; }
}

/// <summary>
/// The manifest assignment applied to the documents that existed in the workspace snapshot.
/// </summary>
public sealed record ManifestDocumentsApplication
{
    /// <summary>
    /// Gets the documents that existed, in the snapshot order.
    /// </summary>
    public IReadOnlyList<ManifestDocumentApplication> Documents { get; init; }
        = Array.Empty<ManifestDocumentApplication>();

    /// <summary>
    /// Gets the typed refusal when the manifest refused to apply.
    /// This includes an absent manifest, which is a modeled refusal rather than a read failure.
    /// </summary>
    public ResourceApplyRefusal? Refusal { get; init; }
}

/// <summary>
/// A manifest file within `RESOURCES_DIR` and the backend's safety rules.
/// </summary>
public enum ManifestFileRefusal
{
    /// <summary>
    /// The name is empty, contains path elements, or names a different file.
    /// </summary>
    UnsafeName,

    /// <summary>
    /// The manifest does not exist in the `RESOURCES_DIR` workspace.
    /// </summary>
    NotFound,

    /// <summary>
    /// This app may not read the file.
    /// </summary>
    Denied,

    /// <summary>
    /// The file is larger than any manifest is read at.
    /// </summary>
    TooLarge,

    /// <summary>
    /// The file could not be read, or is not UTF-8 text.
    /// </summary>
    Unreadable,
}

/// <summary>
/// One manifest file's decoded text or its refusal.
/// </summary>
public sealed record ManifestFileReading
{
    /// <summary>
    /// Gets the manifest file name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the human-readable display path stating `RESOURCES_DIR`.
    /// </summary>
    public required string Path { get; init; }

    /// <summary>
    /// Gets the decoded manifest text, or null when the file was refused.
    /// </summary>
    public string? Text { get; init; }

    /// <summary>
    /// Gets the reason the manifest file was not listed or read.
    /// </summary>
    public ManifestFileRefusal? Refusal { get; init; }
}
