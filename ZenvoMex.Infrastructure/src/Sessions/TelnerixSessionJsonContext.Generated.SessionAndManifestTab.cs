/*
 * Builds the System.Text.Json contracts that TelnerixSessionJsonContext uses to read and write
 * TelnerixSession, TelnerixTab and ManifestSessionTab from prebuilt metadata. Each Create_ method
 * first defers to a converter registered on the options for that type. Otherwise it assembles
 * object info from three parts: a property initializer, an optional creator with
 * constructor-parameter metadata, and a handler that writes straight to a Utf8JsonWriter. A
 * session holds two required init-only members that are filled through an argument array. A tab
 * exposes only Key and has no creator, and a manifest tab takes six strings by position.
 */
#pragma warning disable CS8669

namespace ZenvoMex.Infrastructure.Sessions;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

using global::ZenvoMex.Domain.Sessions;

using global::Jalronor.Sdk.Desktop.Sessions;

internal sealed partial class TelnerixSessionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
    /// <summary>
    /// Returns the contract for TelnerixSession. The same post-step runs on both branches, so the
    /// resolver is tagged whether the contract comes from a runtime converter or from the object
    /// info below.
    /// </summary>
    private JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TelnerixSession> Create_TelnerixSession(JsonSerializerOptions options)
    {
        // When the options carry a converter for TelnerixSession, that converter's contract wins
        // and none of the metadata below is built.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZenvoMex.Domain.Sessions.TelnerixSession>(options, out JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TelnerixSession>? jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::ZenvoMex.Domain.Sessions.TelnerixSession>
            {
                // With no parameterless creator, reading a session must go through the
                // argument-array creator, which receives the values collected for Editor and
                // Namespace.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ZenvoMex.Domain.Sessions.TelnerixSession
                {
                    // The args indexes must match the Position values in
                    // TelnerixSessionCtorParamInit, which are Editor = 0 and Namespace = 1. If the
                    // two disagree, the cast throws or the wrong value is assigned.
                    Editor = (global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::ZenvoMex.Domain.Sessions.TelnerixTab>)args[0],
                    Namespace = (global::ZenvoMex.Domain.Sessions.NamespaceChoice)args[1],
                },
                PropertyMetadataInitializer = _ => TelnerixSessionPropInit(options),
                ConstructorParameterMetadataInitializer = TelnerixSessionCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.TelnerixSession).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null),
                SerializeHandler = TelnerixSessionSerializeHandler,
            };

            // The options are passed in so the property metadata is created against the same
            // options that will use this contract.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            // A null NumberHandling leaves number handling to whatever the options specify instead
            // of overriding it for this type.
            jsonTypeInfo.NumberHandling = default(JsonNumberHandling?);
        }

        // Marks this context as the source of the contract, including when the contract came from
        // a runtime converter.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// The array size of 2 must match the number of members filled in below, one slot each for
    /// Editor and Namespace.
    /// </summary>
    private static JsonPropertyInfo[] TelnerixSessionPropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[2];
        var info0 = new JsonPropertyInfoValues<global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::ZenvoMex.Domain.Sessions.TelnerixTab>>
        {
            // Editor is init-only, so this contract's setter only throws; its value is supplied
            // through the argument-array creator at construction instead.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.TelnerixSession),
            Converter = null,
            Getter = static obj => ((global::ZenvoMex.Domain.Sessions.TelnerixSession)obj).Editor,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(JsonNumberHandling?),
            PropertyName = "Editor",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.TelnerixSession).GetProperty("Editor", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::ZenvoMex.Domain.Sessions.TelnerixTab>), Type.EmptyTypes, null),
        };

        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
        // Marking Editor required makes reading JSON that lacks it fail with a JsonException
        // instead of leaving it unset.
        properties[0].IsRequired = true;
        // Both nullability flags are false, so when the options respect nullable annotations a
        // null Editor is rejected on write and on read.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;
        var info1 = new JsonPropertyInfoValues<global::ZenvoMex.Domain.Sessions.NamespaceChoice>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.TelnerixSession),
            Converter = null,
            Getter = static obj => ((global::ZenvoMex.Domain.Sessions.TelnerixSession)obj).Namespace,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(JsonNumberHandling?),
            PropertyName = "Namespace",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.TelnerixSession).GetProperty("Namespace", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(global::ZenvoMex.Domain.Sessions.NamespaceChoice), Type.EmptyTypes, null),
        };

        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
        // Namespace gets the same rules as Editor: it must be present in the JSON and may not be
        // null under nullable-annotation checks.
        properties[1].IsRequired = true;
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;
        return properties;
    }

    /// <summary>
    /// Fast write path for a session: writes an object with the editor first and the namespace
    /// second, each through its own contract.
    /// </summary>
    private void TelnerixSessionSerializeHandler(Utf8JsonWriter writer, global::ZenvoMex.Domain.Sessions.TelnerixSession? value)
    {
        // A null session becomes a JSON null literal rather than an empty object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WritePropertyName(PropName_editor);
        // The editor is written through the EditorSessionTelnerixTab metadata, so its tabs use
        // this context's contracts instead of falling back to reflection.
        JsonSerializer.Serialize(writer, value.Editor, EditorSessionTelnerixTab);
        writer.WritePropertyName(PropName_namespace);
        // Namespace is written by calling its handler directly, so it shares the same writer state
        // and needs no round trip through JsonSerializer.
        NamespaceChoiceSerializeHandler(writer, value.Namespace);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Describes the two creator arguments. IsMemberInitializer marks them as init properties set
    /// by the creator rather than real constructor parameters, and Position sets each one's index
    /// in the args array.
    /// </summary>
    private static JsonParameterInfoValues[] TelnerixSessionCtorParamInit() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues
        {
            // The Name and ParameterType here must match the property metadata, so that a JSON
            // value read for Editor lands in the same argument slot.
            Name = "Editor",
            ParameterType = typeof(global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::ZenvoMex.Domain.Sessions.TelnerixTab>),
            Position = 0,
            IsNullable = false,
            IsMemberInitializer = true
        },
        new JsonParameterInfoValues
        {
            Name = "Namespace",
            ParameterType = typeof(global::ZenvoMex.Domain.Sessions.NamespaceChoice),
            Position = 1,
            IsNullable = false,
            IsMemberInitializer = true
        }
    };

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TelnerixTab> TelnerixTab => this._TelnerixTab ??= (JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TelnerixTab>)Options.GetTypeInfo(typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab));

    /// <summary>
    /// Returns the contract for TelnerixTab, following the same converter-first pattern as the
    /// session contract.
    /// </summary>
    private JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TelnerixTab> Create_TelnerixTab(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZenvoMex.Domain.Sessions.TelnerixTab>(options, out JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TelnerixTab>? jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::ZenvoMex.Domain.Sessions.TelnerixTab>
            {
                // Neither creator is set, so this contract gives the serializer no way to
                // construct a TelnerixTab, and the Key setter below is also absent.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => TelnerixTabPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = null,
                SerializeHandler = TelnerixTabSerializeHandler,
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = default(JsonNumberHandling?);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static JsonPropertyInfo[] TelnerixTabPropInit(JsonSerializerOptions options)
    {
        // Key is the only member in a tab's contract, so nothing else on a TelnerixTab reaches the
        // JSON through this metadata.
        var properties = new JsonPropertyInfo[1];
        // Key is declared virtual, so the getter's call dispatches to any override on the runtime
        // type of the tab.
        var info0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = true,
            DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab),
            Converter = null,
            Getter = static obj => ((global::ZenvoMex.Domain.Sessions.TelnerixTab)obj).Key,
            Setter = null,
            IgnoreCondition = default(JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(JsonNumberHandling?),
            PropertyName = "Key",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab).GetProperty("Key", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), Type.EmptyTypes, null),
        };

        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
        // Key is marked non-nullable on get only and is not required, since this contract has no
        // setter or creator argument to enforce presence on read.
        properties[0].IsGetNullable = false;
        return properties;
    }

    /// <summary>
    /// Fast write path for a tab: a null tab becomes a JSON null, otherwise an object with a single
    /// Key string.
    /// </summary>
    private void TelnerixTabSerializeHandler(Utf8JsonWriter writer, global::ZenvoMex.Domain.Sessions.TelnerixTab? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // Utf8JsonWriter.WriteString writes a JSON null for a null string, so a null Key still
        // produces the key name with a null value.
        writer.WriteString(PropName_key, value.Key);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public JsonTypeInfo<global::ZenvoMex.Domain.Sessions.ManifestSessionTab> ManifestSessionTab => this._ManifestSessionTab ??= (JsonTypeInfo<global::ZenvoMex.Domain.Sessions.ManifestSessionTab>)Options.GetTypeInfo(typeof(global::ZenvoMex.Domain.Sessions.ManifestSessionTab));

    /// <summary>
    /// Returns the contract for ManifestSessionTab; unlike a plain tab, it can be read back through
    /// a six-argument creator.
    /// </summary>
    private JsonTypeInfo<global::ZenvoMex.Domain.Sessions.ManifestSessionTab> Create_ManifestSessionTab(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZenvoMex.Domain.Sessions.ManifestSessionTab>(options, out JsonTypeInfo<global::ZenvoMex.Domain.Sessions.ManifestSessionTab>? jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::ZenvoMex.Domain.Sessions.ManifestSessionTab>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ZenvoMex.Domain.Sessions.ManifestSessionTab
                {
                    // Slots 0 through 5 map, in order, to ApiVersion, Kind, Namespace, Name,
                    // Edited and Unencodable, and must line up with the positions in
                    // ManifestSessionTabCtorParamInit. Casting a null argument to string yields
                    // null instead of throwing.
                    ApiVersion = (string)args[0],
                    Kind = (string)args[1],
                    Namespace = (string)args[2],
                    Name = (string)args[3],
                    Edited = (string)args[4],
                    Unencodable = (string)args[5],
                },
                PropertyMetadataInitializer = _ => ManifestSessionTabPropInit(options),
                ConstructorParameterMetadataInitializer = ManifestSessionTabCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.ManifestSessionTab).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null),
                SerializeHandler = ManifestSessionTabSerializeHandler,
            };

            // The resulting contract combines the creator above with the property list from
            // ManifestSessionTabPropInit and the ManifestSessionTabSerializeHandler write path.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = default(JsonNumberHandling?);
        }

        // As with the other contracts, the resolver is recorded on both the converter branch and
        // the built-object branch before returning.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
