/*
 * Turns a YAML edit of one known cluster resource into an apply through the gateway, and folds
 * every failure along the way into one refusal shape. ApplyAsync parses the text through the
 * shared ManifestTexts cache and checks that the manifest still names the same resource. It then
 * fills in the namespace and version, discovers the resource type and only then writes. Refused
 * translates error codes into refusal kinds. Of converts the gateway's write result into either
 * that refusal or the applied identity, YAML and version.
 */
using System.Collections.Immutable;
using Jalronor.Sdk.Domain;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using ResourceManifest = ZenvoMex.Domain.Resources.ResourceManifest;

namespace ZenvoMex.Application.Resources;

internal static class ManifestApplications
{
    /// <summary>
    /// Steps run in a fixed order, and the first failure returns a refusal. A parse failure keeps
    /// its line and column, and a mismatch with the target resource is reported before any cluster
    /// call is made. Discovery must succeed before anything is written.
    /// </summary>
    public static async Task<ResourceApplication> ApplyAsync(ManifestTexts texts, IClusterGateway gateway, string context, ResourceIdentity resource, string yaml, string? version, bool force, CancellationToken cancellationToken)
    {
        ManifestReading reading = texts.ReadingOf(yaml);
        if (reading.Manifest is not { } declared)
        {
            return Refused(reading);
        }
        Error? other = OtherThan(declared, resource);
        if (other is not null)
        {
            return Refused(other);
        }
        // OtherThan lets a manifest without metadata.namespace through, so the target's namespace
        // is filled in here; a manifest that names its own namespace has already been checked to
        // match it.
        if (declared.Namespace is null && resource.Namespace is not null)
        {
            declared = declared.InNamespace(resource.Namespace);
        }
        // A supplied version pins the manifest through AtVersion. Null leaves the manifest exactly
        // as parsed.
        if (version is not null)
        {
            declared = declared.AtVersion(version);
        }
        ResourceTypeDiscovery discovery = await gateway.DiscoverAsync(context, declared.ApiVersion, declared.Kind, cancellationToken);
        if (discovery.Type is not { } type)
        {
            return Refused(discovery.Outcome.Error);
        }
        ResourceWriting writing = await gateway.ApplyAsync(context, type, declared, force, false, cancellationToken);
        return Of(type, writing);
    }

    /// <summary>
    /// Compares fields in a fixed order with ordinal, case-sensitive equality and reports only the
    /// first mismatch. For example, a manifest that differs in both kind and name yields the "kind"
    /// error. A missing manifest namespace matches any target namespace, but apiVersion, kind and
    /// name must always match.
    /// </summary>
    public static Error? OtherThan(ResourceManifest manifest, ResourceIdentity resource)
    {
        if (!string.Equals(manifest.ApiVersion, resource.ApiVersion, StringComparison.Ordinal))
        {
            return ManifestErrors.OtherResource("apiVersion");
        }
        if (!string.Equals(manifest.Kind, resource.Kind, StringComparison.Ordinal))
        {
            return ManifestErrors.OtherResource("kind");
        }
        if (manifest.Namespace is { } @namespace && !string.Equals(@namespace, resource.Namespace, StringComparison.Ordinal))
        {
            return ManifestErrors.OtherResource("metadata.namespace");
        }
        if (!string.Equals(manifest.Name, resource.Name, StringComparison.Ordinal))
        {
            return ManifestErrors.OtherResource("metadata.name");
        }
        return null;
    }

    public static ResourceApplication Refused(ManifestReading reading)
    {
        return Refused(reading.Outcome.Error, reading.Position);
    }

    /// <summary>
    /// Codes not listed fall to Other, and resource.not-served shares UnknownType with
    /// resource.unknown-type. Subject is dropped for the failed, not-found and forbidden codes and
    /// is otherwise the first error subject, or null when there is none. Line and column exist only
    /// when a parse position is given, and null causes or conflicts become empty lists.
    /// </summary>
    public static ResourceApplication Refused(Error error, ManifestPosition? position = null, IReadOnlyList<ResourceCause>? causes = null, IReadOnlyList<ResourceConflict>? conflicts = null)
    {
        return new ResourceApplication
        {
            Refusal = new ResourceApplyRefusal
            {
                Kind = (error.Code switch
                {
                    "manifest.syntax" => ResourceApplyRefusalKind.Syntax,
                    "manifest.several-documents" => ResourceApplyRefusalKind.SeveralDocuments,
                    "manifest.missing-field" => ResourceApplyRefusalKind.MissingField,
                    "manifest.malformed-name" => ResourceApplyRefusalKind.MalformedName,
                    "manifest.other-resource" => ResourceApplyRefusalKind.OtherResource,
                    "resource.unknown-type" => ResourceApplyRefusalKind.UnknownType,
                    "resource.not-served" => ResourceApplyRefusalKind.UnknownType,
                    "resource.changed" => ResourceApplyRefusalKind.Changed,
                    "resource.already-exists" => ResourceApplyRefusalKind.AlreadyExists,
                    "resource.invalid" => ResourceApplyRefusalKind.Invalid,
                    "resource.conflict" => ResourceApplyRefusalKind.Conflict,
                    "resource.forbidden" => ResourceApplyRefusalKind.Forbidden,
                    _ => ResourceApplyRefusalKind.Other,
                }),
                Message = error.Message,
                Subject = (error.Code is "resource.failed" or "resource.not-found" or "resource.forbidden" ? null : (error.Subjects.FirstOrDefault())),
                Line = position?.Line,
                Column = position?.Column,
                Causes = [.. (causes ?? []).Select((ResourceCause cause) => new ResourceFieldCause
                {
                    Field = cause.Field,
                    Message = cause.Message
                })],
                Conflicts = [.. (conflicts ?? []).Select((ResourceConflict conflict) => new ResourceFieldConflict
                {
                    Field = conflict.Field,
                    Manager = conflict.Manager
                })]
            }
        };
    }

    /// <summary>
    /// A write that carries an error becomes a refusal with the write's causes and conflicts but no
    /// position. Otherwise the identity combines the discovered type's apiVersion and kind with the
    /// namespace and name that the write reports.
    /// </summary>
    public static ResourceApplication Of(ResourceType type, ResourceWriting writing)
    {
        Error? error = writing.Outcome.Error;
        if (error is not null)
        {
            return Refused(error, null, writing.Causes, writing.Conflicts);
        }
        return new ResourceApplication
        {
            Identity = new ResourceIdentity
            {
                ApiVersion = type.ApiVersion,
                Kind = type.Kind,
                Namespace = writing.Namespace,
                Name = writing.Name
            },
            Yaml = writing.Yaml,
            Version = writing.Version
        };
    }
}
