using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenvoMex.Domain.Resources;

/// <summary>A manifest this application edits, read down to the part two of its features agree on.</summary>
/// <remarks>
/// The editor shows what is written and applying writes it. The part that has to agree between them is
/// named once, here, so neither can be handed a different part than the other.
/// </remarks>
public sealed partial class ResourceManifest
{
    /// <summary>
    /// This is the longest a DNS-1123 subdomain may be. The pattern below sets no length, so this
    /// bound is checked beside it.
    /// </summary>
    public const int TheLongestName = 253;

    /// <summary>
    /// resourceVersion is not among these, because it is what says an edit is against the current
    /// object. AtVersion handles it.
    /// </summary>
    private static readonly string[] TheWrittenMetadata = ["uid", "creationTimestamp", "generation", "managedFields", "selfLink"];

    private ResourceManifest(ManifestMapping body)
    {
        Body = body;

        // The casts and null-forgiving reads rely on the caller. From checks these fields before
        // constructing, and the other callers keep the metadata it left.
        var metadata = (ManifestMapping)body["metadata"];
        ApiVersion = TextOf(body["apiVersion"])!;
        Kind = TextOf(body["kind"])!;
        Name = TextOf(metadata["name"])!;
        Namespace = TextOf(metadata["namespace"]);
        ResourceVersion = TextOf(metadata["resourceVersion"]);
    }

    /// <summary>Its group and version together, which is what its manifest declares.</summary>
    public string ApiVersion { get; }

    /// <summary>Its API group: empty for the core group.</summary>
    public string Group => ApiVersion.Contains('/', StringComparison.Ordinal)
        ? ApiVersion[..ApiVersion.IndexOf('/', StringComparison.Ordinal)]
        : "";

    /// <summary>Its version within its group.</summary>
    public string Version => ApiVersion[(ApiVersion.IndexOf('/', StringComparison.Ordinal) + 1)..];

    /// <summary>Its kind: "Pod", "Deployment".</summary>
    public string Kind { get; }

    public string Name { get; }

    /// <summary>Its namespace, or <see langword="null"/> for a kind that does not live in one.</summary>
    public string? Namespace { get; }

    /// <summary>Its version, as written - which is what says an edit is against the current object and not a fork of it.</summary>
    public string? ResourceVersion { get; }

    /// <summary>Its body: what the editor shows and what applying writes.</summary>
    public ManifestMapping Body { get; }

    /// <summary>
    /// Reads the manifest an editor holds down to the document that applying would write, or says why
    /// no such document can be read from it.
    /// </summary>
    /// <remarks>
    /// A fault of the document's shape, a field it lacks, or a name the cluster would not accept is about
    /// what was typed, and is reported as this application's own.
    /// </remarks>
    public static ManifestReading From(IReadOnlyList<ManifestNode> documents)
    {
        ArgumentNullException.ThrowIfNull(documents);

        // An empty document is not a spelling of anything - it is what a trailing separator, or a
        // template a person types around, leaves behind. Counting it would make "---" before a manifest
        // two manifests, which is not what anyone meant.
        var present = new List<ManifestNode>();
        present.AddRange(documents.Where(document => !IsEmpty(document)));
        // From here on, only non-empty documents count, including in the number the
        // several-documents error reports.
        documents = present;

        // The cluster names one object at a time, and a manifest naming more than one has no single
        // object to be edited against.
        if (documents.Count > 1)
        {
            return ManifestReading.Failed(ManifestErrors.SeveralDocuments(documents.Count));
        }

        // No document at all, or one that is a scalar or sequence rather than a mapping, is
        // reported as lacking apiVersion.
        if (documents.Count == 0 || documents[0] is not ManifestMapping document)
        {
            return ManifestReading.Failed(ManifestErrors.MissingField("apiVersion"));
        }

        // Two things are needed to be able to ask the cluster for a manifest at all: what it is, and
        // what it is called. Everything else the cluster will complain about in its own words.
        foreach (var field in new[] { "apiVersion", "kind" })
        {
            // TextOf reads an empty string as absent, so an empty apiVersion counts as missing
            // too.
            if (TextOf(document[field]) is null)
            {
                return ManifestReading.Failed(ManifestErrors.MissingField(field));
            }
        }

        if (document["metadata"] is not ManifestMapping metadata || TextOf(metadata["name"]) is not { } name)
        {
            return ManifestReading.Failed(ManifestErrors.MissingField("metadata.name"));
        }

        // For example, "web-1.prod" passes. "Web", "-web" and "web_1" fail the pattern, and a
        // 254-character name fails the length.
        if (name.Length > TheLongestName || !AName().IsMatch(name))
        {
            return ManifestReading.Failed(ManifestErrors.MalformedName(name));
        }

        // What the cluster writes into an object as it is read back is not what a manifest declares: its
        // status, and the identity and bookkeeping in its metadata. Applying does not write them, so they
        // are left out.
        return ManifestReading.Read(new ResourceManifest(document.Without("status").With("metadata", metadata.Without(TheWrittenMetadata))));
    }

    /// <summary>The same manifest, in the namespace given.</summary>
    public ResourceManifest InNamespace(string @namespace)
    {
        ArgumentException.ThrowIfNullOrEmpty(@namespace);
        // The value is written quoted rather than plain, so a namespace that looks like a number
        // or boolean stays a string.
        return WithMetadata("namespace", new ManifestScalar { Text = @namespace, IsPlain = false });
    }

    /// <summary>The same manifest, edited against the version given, or against none.</summary>
    public ResourceManifest AtVersion(string? version)
    {
        if (version is not null)
        {
            // It is quoted for the same reason, so a version of digits alone stays a string.
            return WithMetadata("resourceVersion", new ManifestScalar { Text = version, IsPlain = false });
        }

        // With no version, the field is removed rather than set empty.
        var metadata = (ManifestMapping)Body["metadata"];
        return new(Body.With("metadata", metadata.Without("resourceVersion")));
    }

    /// <summary>
    /// Whether this manifest declares the same object as <paramref name="other"/>, the version aside.
    /// </summary>
    public bool DeclaresTheSameAs(ResourceManifest other)
    {
        ArgumentNullException.ThrowIfNull(other);
        // Both sides lose resourceVersion first. Mapping fields match by name, so bodies with the
        // same fields in a different order are alike.
        return Alike(AtVersion(null).Body, other.AtVersion(null).Body);
    }

    /// <summary>
    /// Whether two nodes say the same: mappings field for field by name, sequences item for item in
    /// order, scalars by text, style and tag.
    /// </summary>
    private static bool Alike(ManifestNode one, ManifestNode other) => (one, other) switch
    {
        (ManifestMapping mine, ManifestMapping theirs) => mine.Fields.Count == theirs.Fields.Count
            && mine.Fields.All(field => theirs[field.Name] is { } counterpart && Alike(field.Value, counterpart)),
        (ManifestSequence mine, ManifestSequence theirs) => mine.Items.Count == theirs.Items.Count
            && mine.Items.Zip(theirs.Items).All(pair => Alike(pair.First, pair.Second)),
        (ManifestScalar mine, ManifestScalar theirs) => mine.IsNull && theirs.IsNull
            || (!mine.IsNull && !theirs.IsNull
                && mine.Text == theirs.Text && mine.IsPlain == theirs.IsPlain && mine.Tag == theirs.Tag),
        _ => false,
    };

    private ResourceManifest WithMetadata(string name, ManifestNode value)
    {
        var metadata = (ManifestMapping)Body["metadata"];
        return new(Body.With("metadata", metadata.With(name, value)));
    }

    /// <summary>
    /// This returns null for a mapping, a sequence, a null scalar or an empty string, so each of
    /// these counts as absent.
    /// </summary>
    internal static string? TextOf(ManifestNode value) => value is ManifestScalar scalar && !scalar.IsNull && scalar.Text is { Length: > 0 } text
        ? scalar.Text
        : null;

    /// <summary>Whether a document holds nothing: a null one, or one written out as an empty map.</summary>
    internal static bool IsEmpty(ManifestNode document) => document is ManifestScalar { IsNull: true }
        || document is ManifestMapping { Fields: [] };

    /// <summary>A DNS-1123 subdomain, which is what an object's own name has to be.</summary>
    [GeneratedRegex(@"^[a-z0-9]([-a-z0-9]*[a-z0-9])?(\.[a-z0-9]([-a-z0-9]*[a-z0-9])?)*$")]
    private static partial Regex AName();
}
