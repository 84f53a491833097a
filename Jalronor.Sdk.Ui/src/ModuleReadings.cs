using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui;

/// <summary>
/// The way to read what an <see cref="IJSObjectReference" /> hands back.
/// </summary>
internal static class ModuleReadings
{
    /// <summary>
    /// Calls a function of JavaScript and reads what it means back.
    /// </summary>
    public static async ValueTask<T?> ReadAsync<T>(
        this IJSObjectReference module,
        string identifier,
        JsonTypeInfo<T> type,
        params object?[] args)
        where T : class =>
        Read(await module.InvokeAsync<JsonElement?>(identifier, args), type);

    /// <summary>
    /// Means what JavaScript wrote back.
    /// </summary>
    /// <remarks>
    /// A function that hands back nothing gives <c>undefined</c> or <c>null</c>,
    /// and neither is a reason to fail, so a read that has nothing is
    /// <c>null</c>.
    /// </remarks>
    public static T? Read<T>(JsonElement? result, JsonTypeInfo<T> type)
        where T : class =>
        result is not { ValueKind: not (JsonValueKind.Undefined or JsonValueKind.Null) } json
            ? null
            : json.Deserialize(type);
}
