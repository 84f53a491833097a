#pragma warning disable SYSLIB0025
#pragma warning disable SYSLIB0026
#pragma warning disable SYSLIB0029
#pragma warning disable SYSLIB0037
#pragma warning disable SYSLIB0046
#pragma warning disable SYSLIB0062
namespace ZenvoMex.Infrastructure.Sessions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using ZenvoMex.Domain.Sessions;
    using Jalronor.Sdk.Desktop.Sessions;

#nullable enable annotations

    internal sealed partial class TelnerixSessionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the per-property metadata for NewManifestSessionTab from the supplied options.
        /// The array order is the member order the serializer sees, and it matches the write order
        /// in NewManifestSessionTabSerializeHandler. Each entry pairs a getter lambda with either a
        /// throwing setter or no setter.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] NewManifestSessionTabPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Eight entries: the six data properties, then Key twice. One Key entry is declared on
            // NewManifestSessionTab and one on the TelnerixTab base. If a property is added, this
            // length and the indices below must grow with it.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

            // Id is a value type, so it is never null and needs no nullability flags, unlike the
            // string entries that follow.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid>
            {
                // IsVirtual is false here and true only for the Key entries, because Key is
                // declared on the base type and overridable.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.NewManifestSessionTab)obj).Id,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.Guid), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // CreatePropertyInfo binds the values to these options, so naming policy and
            // converters from the options apply to the entry.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Guid>(options, info0);
            // Marked required, so a JSON object without an Id is rejected on read instead of
            // leaving Guid.Empty.
            properties[0].IsRequired = true;

            // Kind, like Yaml below, is a non-nullable required string; the same three flags
            // follow its creation.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.NewManifestSessionTab)obj).Kind,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Index 1 must stay in step with position 1 in NewManifestSessionTabCtorParamInit,
            // since the creator fills members from that argument array.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // Required, so a missing Kind fails the read.
            properties[1].IsRequired = true;
            // IsGetNullable false records that the getter is declared to return a non-null string.
            properties[1].IsGetNullable = false;
            // IsSetNullable false records that a null must not be assigned; these flags take
            // effect when the options respect nullable annotations.
            properties[1].IsSetNullable = false;

            // Yaml carries the manifest text itself and is required and non-nullable in the same
            // way as Kind.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.NewManifestSessionTab)obj).Yaml,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Yaml",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab).GetProperty("Yaml", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Index 2, matching constructor parameter position 2.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            // Without this, a JSON object lacking Yaml would be accepted.
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            // The values type uses string? while CreatePropertyInfo below uses string; the
            // question mark is only an annotation, so both name the same runtime type.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.NewManifestSessionTab)obj).Edited,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Edited",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab).GetProperty("Edited", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // No IsRequired or nullability flags are set, so Edited may be absent or null; in both
            // cases the member stays null.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            // File is optional and nullable, handled the same way as Edited.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.NewManifestSessionTab)obj).File,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "File",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab).GetProperty("File", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Index 4, matching constructor parameter position 4.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            // FileName is optional and nullable; it is the last data member before the two Key
            // entries.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.NewManifestSessionTab)obj).FileName,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FileName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab).GetProperty("FileName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Index 5 is the last entry that has a constructor parameter; the Key entries have
            // none.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

            // Key entry declared on NewManifestSessionTab. Setter is null, so deserialization
            // cannot assign it and any incoming Key value has no effect on the object.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.TelnerixTab)((global::ZenvoMex.Domain.Sessions.NewManifestSessionTab)obj)).Key,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab).GetProperty("Key", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // No IsRequired here, because a member with no setter cannot be filled from JSON
            // anyway.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);
            // Only the getter side gets a nullability flag, since there is no setter.
            properties[6].IsGetNullable = false;

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // This second Key entry comes from the TelnerixTab base declaration. It is read
                // through the base type, so the value matches entry 6 when the derived type does
                // not redeclare it.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.TelnerixTab)obj).Key,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab).GetProperty("Key", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Entry 7 reads Key through TelnerixTab; both entries carry the JSON name "Key".
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info7);
            // Same non-null getter rule as entry 6.
            properties[7].IsGetNullable = false;

            // Returned in index order 0 to 7.
            return properties;
        }

        /// <summary>
        /// Writes a NewManifestSessionTab straight to the writer without going through the property
        /// metadata. The key order is Id, Kind, Yaml, Edited, File, FileName, Key, matching the
        /// metadata array.
        /// </summary>
        private void NewManifestSessionTabSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ZenvoMex.Domain.Sessions.NewManifestSessionTab? value)
        {
            // A null tab produces a JSON null, not an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Every member write below sits between this start and the matching end call.
            writer.WriteStartObject();

            // The Guid overload writes Id as a quoted string in the standard hyphenated form.
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_kind, value.Kind);
            writer.WriteString(PropName_yaml, value.Yaml);
            // For Edited, File and FileName, a null string makes WriteString emit a JSON null, so
            // these keys always appear even when unset.
            writer.WriteString(PropName_edited, value.Edited);
            writer.WriteString(PropName_file, value.File);
            writer.WriteString(PropName_fileName, value.FileName);
            // The cast reads Key through TelnerixTab, the same path as the base-declared metadata
            // entry.
            writer.WriteString(PropName_key, ((global::ZenvoMex.Domain.Sessions.TelnerixTab)value).Key);

            // Closes the object; skipping it would leave the writer's nesting unbalanced.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the six values the creator receives as args. Names match the PropertyName entries,
        /// so JSON members are paired with arguments by name.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] NewManifestSessionTabCtorParamInit()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    // IsMemberInitializer true means these are init-only members set in an object
                    // initializer, not real constructor parameters. Position 0 becomes args[0].
                    // Key has no parameter because it has no setter.
                    Name = "Id",
                    ParameterType = typeof(global::System.Guid),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Kind",
                    ParameterType = typeof(string),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Yaml",
                    ParameterType = typeof(string),
                    Position = 2,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Edited",
                    ParameterType = typeof(string),
                    Position = 3,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "File",
                    ParameterType = typeof(string),
                    Position = 4,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "FileName",
                    ParameterType = typeof(string),
                    Position = 5,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
            };
        }

        /// <summary>
        /// Typed access to the overview tab metadata. The first read asks Options.GetTypeInfo and
        /// stores the result in the field; later reads return the stored instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZenvoMex.Domain.Sessions.OverviewSessionTab> OverviewSessionTab
        {
            // GetTypeInfo goes through the options' resolver chain, which can end in
            // Create_OverviewSessionTab; the cast is to the generic form the callers need.
            get => _OverviewSessionTab ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZenvoMex.Domain.Sessions.OverviewSessionTab>)Options.GetTypeInfo(typeof(global::ZenvoMex.Domain.Sessions.OverviewSessionTab));
        }

        /// <summary>
        /// Builds object metadata for OverviewSessionTab, unless the options carry a converter for
        /// this type.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZenvoMex.Domain.Sessions.OverviewSessionTab> Create_OverviewSessionTab(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options hold a custom converter for OverviewSessionTab, the method returns
            // type info wrapping that converter, and the block below is skipped entirely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZenvoMex.Domain.Sessions.OverviewSessionTab>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZenvoMex.Domain.Sessions.OverviewSessionTab> jsonTypeInfo))
            {
                // Ties together the creator, the two initializers and the direct serialize
                // handler.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ZenvoMex.Domain.Sessions.OverviewSessionTab>
                {
                    // ObjectCreator is null, so there is no parameterless creation path; reads
                    // always go through the creator with args.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ZenvoMex.Domain.Sessions.OverviewSessionTab
                    {
                        // args[0] is the ShowsEvents value at position 0. For JSON
                        // {"ShowsEvents":true,"Key":"x"}, args[0] is true, the tab is created with
                        // ShowsEvents true, and Key is not applied.
                        ShowsEvents = (bool)args[0],
                    },
                    PropertyMetadataInitializer = _ => OverviewSessionTabPropInit(options),
                    ConstructorParameterMetadataInitializer = OverviewSessionTabCtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::ZenvoMex.Domain.Sessions.OverviewSessionTab).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = OverviewSessionTabSerializeHandler,
                };

                // CreateObjectInfo combines these values with the options into the final
                // JsonTypeInfo.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ZenvoMex.Domain.Sessions.OverviewSessionTab>(options, objectInfo);
                // No type-level number handling, so the options' own setting applies.
                jsonTypeInfo.NumberHandling = default;
            }
            // Runs on both branches and marks this context as the source of the type info,
            // including the custom-converter case.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Same layout as the manifest tab: ShowsEvents, then Key declared on the derived type,
        /// then Key declared on TelnerixTab.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OverviewSessionTabPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Three entries: ShowsEvents at index 0 and the two Key entries at 1 and 2.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            // The ShowsEvents flag is a bool, so it needs neither required nor nullability flags.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                // Not virtual and declared on OverviewSessionTab itself; the setter throws because
                // the value arrives through the creator.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.OverviewSessionTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.OverviewSessionTab)obj).ShowsEvents,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ShowsEvents",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.OverviewSessionTab).GetProperty("ShowsEvents", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Not marked required, so a missing ShowsEvents leaves the flag at false.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);

            // Key as seen on OverviewSessionTab, read by casting to TelnerixTab; it has no setter.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.OverviewSessionTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.TelnerixTab)((global::ZenvoMex.Domain.Sessions.OverviewSessionTab)obj)).Key,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.OverviewSessionTab).GetProperty("Key", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Index 1, following ShowsEvents.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // The getter is declared non-null.
            properties[1].IsGetNullable = false;

            // Key as declared on TelnerixTab, the base of OverviewSessionTab.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Sessions.TelnerixTab)obj).Key,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab).GetProperty("Key", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Last entry, index 2.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            // Same non-null getter rule as index 1.
            properties[2].IsGetNullable = false;

            // The array length of three must match the entries filled above.
            return properties;
        }

        /// <summary>
        /// Writes the overview tab as an object holding ShowsEvents and Key.
        /// </summary>
        private void OverviewSessionTabSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ZenvoMex.Domain.Sessions.OverviewSessionTab? value)
        {
            // A null tab is written as a JSON null.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Opens the object before the two members.
            writer.WriteStartObject();

            // ShowsEvents is written as a JSON true or false literal, not as a string.
            writer.WriteBoolean(PropName_showsEvents, value.ShowsEvents);
            // Key is written once, read through TelnerixTab.
            writer.WriteString(PropName_key, ((global::ZenvoMex.Domain.Sessions.TelnerixTab)value).Key);

            writer.WriteEndObject();
        }

        /// <summary>
        /// A single initializer value, ShowsEvents, at position 0, which the creator reads as
        /// args[0].
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OverviewSessionTabCtorParamInit()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    // The name must equal the PropertyName "ShowsEvents" so the JSON member
                    // reaches this argument.
                    Name = "ShowsEvents",
                    ParameterType = typeof(bool),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };
        }

        /// <summary>
        /// Cached TimelineFilters metadata, filled on first access from the options in the same way
        /// as OverviewSessionTab.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TimelineFilters> TimelineFilters
        {
            // Later reads return the stored field without asking the options again.
            get => _TimelineFilters ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TimelineFilters>)Options.GetTypeInfo(typeof(global::ZenvoMex.Domain.Sessions.TimelineFilters));
        }

        /// <summary>
        /// Builds object metadata for TimelineFilters, skipped when the options hold a converter
        /// for this type.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TimelineFilters> Create_TimelineFilters(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered at runtime for TimelineFilters takes priority over the object
            // metadata.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZenvoMex.Domain.Sessions.TimelineFilters>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TimelineFilters> jsonTypeInfo))
            {
                // Wires the creator to TimelineFiltersPropInit, TimelineFiltersCtorParamInit and
                // TimelineFiltersSerializeHandler.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ZenvoMex.Domain.Sessions.TimelineFilters>
                {
                    // There is no parameterless creation path; the creator with args is the only
                    // way to build the object.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ZenvoMex.Domain.Sessions.TimelineFilters
                    {
                        // Args 0 to 7 are the eight bool filters in the order shown, and args[8]
                        // is Text, cast to string. Reordering these members requires the parameter
                        // positions to move with them.
                        WarningsOnly = (bool)args[0],
                        Events = (bool)args[1],
                        Rollouts = (bool)args[2],
                        Restarts = (bool)args[3],
                        Scales = (bool)args[4],
                        Pods = (bool)args[5],
                        Nodes = (bool)args[6],
                        Jobs = (bool)args[7],
                        Text = (string)args[8],
                    },
                    PropertyMetadataInitializer = _ => TimelineFiltersPropInit(options),
                    ConstructorParameterMetadataInitializer = TimelineFiltersCtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::ZenvoMex.Domain.Sessions.TimelineFilters).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = TimelineFiltersSerializeHandler,
                };

                // Combines the values with the options into the final type info.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ZenvoMex.Domain.Sessions.TimelineFilters>(options, objectInfo);
                // Leaves number handling to the options.
                jsonTypeInfo.NumberHandling = default;
            }
            // Set on both branches, so the custom-converter result is also attributed to this
            // context.
            jsonTypeInfo.OriginatingResolver = this;
            // The caller passes this on to the options, which store it for TimelineFilters.
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore SYSLIB0025
#pragma warning restore SYSLIB0026
#pragma warning restore SYSLIB0029
#pragma warning restore SYSLIB0037
#pragma warning restore SYSLIB0046
#pragma warning restore SYSLIB0062
