using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// The settings file of the app's folder: one JSON object holding the desktop's settings, the
/// app's sections and the desktop's other small choices, each under its key.
/// </summary>
internal sealed class DesktopSettingsFile
{
    public const string FileName = "settings.json";

    readonly DesktopJsonFile<JsonObject> _file;
    readonly ILogger _log;

    public DesktopSettingsFile(IAppDataFolder folder, TimeProvider time, ILogger<DesktopSettingsFile> log)
    {
        _file = new DesktopJsonFile<JsonObject>(folder, FileName, DesktopJsonContext.Default.JsonObject, new JsonObject(), time, log);
        _log = log;
    }

    /// <summary>The value under <paramref name="key"/>, or null when there is none or it does not read.</summary>
    public async Task<T?> ReadAsync<T>(string key, JsonTypeInfo<T> typeInfo, CancellationToken cancellationToken)
    {
        var root = (await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value;
        if (!root.TryGetPropertyValue(key, out var node) || node is null)
            return default;
        try
        {
            return node.Deserialize(typeInfo);
        }
        catch (JsonException failure)
        {
            _log.LogWarning(failure, "The setting {Key} does not read, so its default stands.", key);
            return default;
        }
    }

    /// <summary>The same, for a caller that cannot wait: the file is small and read at most once while it stands.</summary>
    public T? Read<T>(string key, JsonTypeInfo<T> typeInfo) =>
        Task.Run(() => ReadAsync(key, typeInfo, CancellationToken.None)).GetAwaiter().GetResult();

    /// <summary>Puts <paramref name="value"/> under <paramref name="key"/>; null removes the key.</summary>
    public Task WriteAsync<T>(string key, T? value, JsonTypeInfo<T> typeInfo, CancellationToken cancellationToken) =>
        _file.UpdateAsync(root =>
        {
            var changed = (JsonObject)root.DeepClone();
            if (value is null)
                changed.Remove(key);
            else
                changed[key] = JsonSerializer.SerializeToNode(value, typeInfo);
            return changed;
        }, cancellationToken);
}
