using System;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Domain.Resources;

/// <summary>The errors a manifest that cannot be read as one resource settles with.</summary>
public static class ManifestErrors
{
    public const string SyntaxCode = "manifest.syntax";
    public const string SeveralDocumentsCode = "manifest.several-documents";
    public const string MissingFieldCode = "manifest.missing-field";
    public const string MalformedNameCode = "manifest.malformed-name";
    public const string OtherResourceCode = "manifest.other-resource";

    /// <summary>The text does not read as YAML; the message is the parser's.</summary>
    public static Error Syntax(string message)
    {
        ArgumentNullException.ThrowIfNull(message);
        return new() { Code = SyntaxCode, Message = message };
    }

    /// <summary>The manifest holds more than one document where one resource was meant.</summary>
    public static Error SeveralDocuments(int count) =>
        new() { Code = SeveralDocumentsCode, Message = $"The manifest holds {count} documents; one resource is edited at a time." };

    /// <summary>The manifest lacks a field, named by its dotted path, such as <c>metadata.name</c>.</summary>
    public static Error MissingField(string field) => Named(MissingFieldCode, field, $"The manifest has no {field}.");

    /// <summary>The name is not a DNS-1123 subdomain the cluster would accept.</summary>
    public static Error MalformedName(string name) => Named(MalformedNameCode, name, $"'{name}' is not a name the cluster accepts.");

    /// <summary>The manifest names another resource than the one edited, by the field that differs.</summary>
    public static Error OtherResource(string field) => Named(OtherResourceCode, field, $"The manifest's {field} names another resource.");

    private static Error Named(string code, string subject, string message)
    {
        ArgumentNullException.ThrowIfNull(subject);
        return new() { Code = code, Message = message, Subjects = [subject] };
    }
}
