/*
 * Builds the watch that follows one resource by name and turns each event into either a change or
 * a bookmark. Watch scopes the stream with a metadata.name field selector. Bookmark events, and
 * any payload that is not a JSON object, become bookmarks that carry only the resource version.
 * Every other event carries the resource as YAML, together with the hash from DeclaredOf.
 * DeclaredOf hashes a canonical form, so two payloads that differ only in key order, status or
 * server-written metadata give the same hash.
 */
using System.Buffers;
using System.Security.Cryptography;
using System.Text.Json;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>The watch that reads one opened manifest, out of the cluster that carries it.</summary>
internal static class ManifestWatches
{
    /// <summary>The watch of one resource by its name.</summary>
    public static LeanWatch Watch(string name, string version) => new()
    {
        Accepted = LeanWatches.Whole,
        Version = version,
        Fields = "metadata.name=" + name,
        Read = (change, resource, _) => ValueTask.FromResult(change is ResourceEventKind.Bookmark
                || resource.ValueKind != JsonValueKind.Object
            ? ResourceEvent.Bookmark(LeanWatches.VersionOf(resource))
            : ResourceEvent.Changed(
                change,
                new WatchedManifest { Yaml = ManifestYaml.Of(resource), Declared = DeclaredOf(resource) },
                LeanWatches.VersionOf(resource))),
    };

    /// <summary>The metadata the API server writes itself, left out of the hash.</summary>
    private static readonly HashSet<string> TheWrittenMetadata = new(
        ["uid", "creationTimestamp", "generation", "managedFields", "selfLink", "resourceVersion"],
        StringComparer.Ordinal);

    /// <summary>
    /// The hash of what a manifest declares. A SHA-256 of a serialization of our own, not of the cluster's
    /// wire bytes: keys in ordinal order, without status and without the metadata the server writes.
    /// </summary>
    public static string DeclaredOf(JsonElement manifest)
    {
        ArrayBufferWriter<byte> buffer = new();
        // The writer is disposed before the hash is taken, which flushes every buffered byte into
        // buffer.
        using (Utf8JsonWriter writer = new(buffer))
        {
            writer.WriteStartObject();
            // EnumerateObject throws for a non-object, and Watch rules that case out before it
            // calls this.
            foreach (JsonProperty property in manifest.EnumerateObject().OrderBy(
                field => field.Name,
                StringComparer.Ordinal))
            {
                if (property.NameEquals("status"))
                {
                    continue;
                }

                writer.WritePropertyName(property.Name);
                // Only the top-level metadata is filtered. A nested metadata, such as one under a
                // template, goes through Write whole, and so does a top-level metadata that is not
                // an object.
                if (property.NameEquals("metadata") && property.Value.ValueKind == JsonValueKind.Object)
                {
                    writer.WriteStartObject();
                    foreach (JsonProperty metadata in property.Value.EnumerateObject().OrderBy(
                        field => field.Name,
                        StringComparer.Ordinal))
                    {
                        if (TheWrittenMetadata.Contains(metadata.Name))
                        {
                            continue;
                        }

                        writer.WritePropertyName(metadata.Name);
                        Write(writer, metadata.Value);
                    }

                    writer.WriteEndObject();
                    // Skips the general write below, which would otherwise emit the metadata value
                    // a second time.
                    continue;
                }

                Write(writer, property.Value);
            }

            writer.WriteEndObject();
        }

        // Convert.ToHexString gives 64 uppercase hex characters for the 32-byte digest.
        return Convert.ToHexString(SHA256.HashData(buffer.WrittenSpan));
    }

    private static void Write(Utf8JsonWriter writer, JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.Object:
                writer.WriteStartObject();
                foreach (JsonProperty field in value.EnumerateObject().OrderBy(
                    field => field.Name,
                    StringComparer.Ordinal))
                {
                    writer.WritePropertyName(field.Name);
                    Write(writer, field.Value);
                }

                writer.WriteEndObject();
                return;

            // Arrays keep their item order, because only object keys are sorted.
            case JsonValueKind.Array:
                writer.WriteStartArray();
                foreach (JsonElement item in value.EnumerateArray())
                {
                    Write(writer, item);
                }

                writer.WriteEndArray();
                return;

            default:
                // Strings, numbers, booleans and null are written as the element holds them.
                value.WriteTo(writer);
                return;
        }
    }
}
