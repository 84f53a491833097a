/*
 * Supplies System.Text.Json contract metadata for two types: TimelineResource, with three strings,
 * and TopologyOptions, with six booleans. It also supplies constructor-parameter metadata for a
 * type with Focus, Options and TopToBottom members. Each public getter caches a JsonTypeInfo that
 * it resolves through Options.GetTypeInfo. Each Create_ method either uses a converter registered
 * on the options or assembles object metadata from the matching PropInit, CtorParamInit and
 * SerializeHandler members. On read, values are gathered into an argument array ordered by the
 * parameter Position values and set through an object initializer, because the properties' own
 * setters throw; on write, the handler emits every property in a fixed order.
 */
#pragma warning disable
namespace ZenvoMex.Infrastructure.Sessions
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    
    internal sealed partial class TelnerixSessionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::ZenvoMex.Domain.Timeline.TimelineResource> TimelineResource
        {
            // The ??= keeps the first resolved instance in _TimelineResource, so later reads skip
            // the lookup. The lookup goes through the options, so whatever resolvers are
            // configured there decide which metadata comes back.
            get => _TimelineResource ??= (JsonTypeInfo<global::ZenvoMex.Domain.Timeline.TimelineResource>)Options.GetTypeInfo(typeof(global::ZenvoMex.Domain.Timeline.TimelineResource));
        }
        
        /// <summary>
        /// Builds the TimelineResource metadata for the given options. A converter registered for
        /// this type on the options takes precedence; in that case the member-by-member description
        /// below is never built.
        /// </summary>
        private JsonTypeInfo<global::ZenvoMex.Domain.Timeline.TimelineResource> Create_TimelineResource(JsonSerializerOptions options)
        {
            // Returns true and fills jsonTypeInfo when the options carry a converter for
            // TimelineResource; false sends control into the block that describes the object
            // member by member.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZenvoMex.Domain.Timeline.TimelineResource>(options, out JsonTypeInfo<global::ZenvoMex.Domain.Timeline.TimelineResource> jsonTypeInfo))
            {
                // ObjectCreator is null, so there is no parameterless path, and every value is
                // first read into an argument array before any instance exists. The creator then
                // reads that array by index: slots 0, 1 and 2 must match the Position values in
                // TimelineResourceCtorParamInit. For input {"Kind":"Pod","Name":"web"} the array
                // holds "Pod", null, "web", which gives Kind "Pod", Namespace null and Name "web".
                // The property initializer ignores its own argument and closes over the options
                // passed to this method.
                JsonObjectInfoValues<global::ZenvoMex.Domain.Timeline.TimelineResource> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ZenvoMex.Domain.Timeline.TimelineResource{Kind = (string)args[0], Namespace = (string)args[1], Name = (string)args[2]},
                    PropertyMetadataInitializer = _ => TimelineResourcePropInit(options),
                    ConstructorParameterMetadataInitializer = TimelineResourceCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Timeline.TimelineResource).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = TimelineResourceSerializeHandler
                };
                // Combines the values above with the options into typed metadata. Number handling
                // is set to null so the choice is left to whatever the options specify.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ZenvoMex.Domain.Timeline.TimelineResource>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both branches, so the returned info records this context as its source even
            // when a custom converter supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes the three string members in slot order Kind, Namespace, Name. Incoming JSON is
        /// matched by name, so the order of properties in the input text does not need to follow
        /// these slots.
        /// </summary>
        private static JsonPropertyInfo[] TimelineResourcePropInit(JsonSerializerOptions options)
        {
            // The size of 3 must equal the number of infos filled below; a slot left unfilled
            // would stay null.
            var properties = new JsonPropertyInfo[3];
            // The setter throws because the property can only be set during initialization.
            // Reading does not rely on it, since values travel through the constructor-parameter
            // path into the creator's object initializer. A null JsonPropertyName keeps the name
            // from PropertyName, subject to any naming policy in the options.
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Timeline.TimelineResource),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Timeline.TimelineResource)obj).Kind,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Timeline.TimelineResource).GetProperty("Kind", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Converter is null above, so CreatePropertyInfo takes the string converter from the
            // options it is given.
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Kind is marked required, so deserializing an object with no Kind property throws a
            // JsonException instead of leaving Kind null.
            properties[0].IsRequired = true;
            // Both nullability flags are false, which lets the serializer refuse a null Kind on
            // read or write, but only when the options turn on nullable-annotation checking; when
            // that is off, the flags change nothing.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            // Namespace gets no required or nullability marks, so it may be absent or null in
            // input. It then reaches the creator as null, which matches IsNullable true on its
            // constructor parameter.
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Timeline.TimelineResource),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Timeline.TimelineResource)obj).Namespace,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Namespace",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Timeline.TimelineResource).GetProperty("Namespace", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Slot 1 holds Namespace with default rules; it is the only string member here that is
            // left optional.
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Timeline.TimelineResource),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Timeline.TimelineResource)obj).Name,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Timeline.TimelineResource).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Slot 2 completes the three-element array with Name.
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            // Name follows the same rules as Kind: it must be present in input, and when
            // nullable-annotation checking is on, a null value is refused in either direction.
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            // Returns the slots in the order Kind, Namespace, Name; only Kind and Name carry the
            // required mark.
            return properties;
        }
        /// <summary>
        /// Writes a TimelineResource straight to the writer, without consulting the property
        /// metadata, whenever the serializer takes this fast path. A null value becomes a JSON null
        /// rather than an empty object.
        /// </summary>
        private void TimelineResourceSerializeHandler(Utf8JsonWriter writer, global::ZenvoMex.Domain.Timeline.TimelineResource value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            // The names written here come from the PropName_ fields rather than from the
            // PropertyName entries above, so the two must agree for written output to read back
            // into the same members.
            writer.WriteStartObject();
            writer.WriteString(PropName_kind, value.Kind);
            // WriteString with a null string writes a JSON null, so a null Namespace appears as an
            // explicit null entry rather than being left out.
            writer.WriteString(PropName_namespace, value.Namespace);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Each entry's Position selects an index in the args array that the TimelineResource
        /// creator reads. IsMemberInitializer true marks these as properties set through the object
        /// initializer, not as real constructor arguments.
        /// </summary>
        private static JsonParameterInfoValues[] TimelineResourceCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Kind, at position 0, and Name, at position 2, are non-nullable parameters;
                // Namespace, at position 1, accepts null.
                Name = "Kind",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Namespace",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::ZenvoMex.Domain.Topology.TopologyOptions> TopologyOptions
        {
            // Uses the same caching as the TimelineResource getter, storing into _TopologyOptions.
            get => _TopologyOptions ??= (JsonTypeInfo<global::ZenvoMex.Domain.Topology.TopologyOptions>)Options.GetTypeInfo(typeof(global::ZenvoMex.Domain.Topology.TopologyOptions));
        }
        
        /// <summary>
        /// Builds the TopologyOptions metadata on the same pattern as Create_TimelineResource,
        /// including the check for a custom converter and the stamping of this context as the
        /// originating resolver.
        /// </summary>
        private JsonTypeInfo<global::ZenvoMex.Domain.Topology.TopologyOptions> Create_TopologyOptions(JsonSerializerOptions options)
        {
            // If the options already hold a converter for TopologyOptions, the six-flag
            // description below is skipped entirely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZenvoMex.Domain.Topology.TopologyOptions>(options, out JsonTypeInfo<global::ZenvoMex.Domain.Topology.TopologyOptions> jsonTypeInfo))
            {
                // The creator casts each args slot to bool, so slots 0 to 5 must hold, in order,
                // GroupPods, ShowReplicaSets, ShowNodes, ShowServiceAccounts, ShowNetworkPolicies
                // and ShowConfiguration, matching the Position values in
                // TopologyOptionsCtorParamInit. A flag missing from input arrives as false:
                // {"ShowNodes":true} yields ShowNodes true and the other five false.
                JsonObjectInfoValues<global::ZenvoMex.Domain.Topology.TopologyOptions> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ZenvoMex.Domain.Topology.TopologyOptions{GroupPods = (bool)args[0], ShowReplicaSets = (bool)args[1], ShowNodes = (bool)args[2], ShowServiceAccounts = (bool)args[3], ShowNetworkPolicies = (bool)args[4], ShowConfiguration = (bool)args[5]},
                    PropertyMetadataInitializer = _ => TopologyOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = TopologyOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Topology.TopologyOptions).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = TopologyOptionsSerializeHandler
                };
                // Number handling is again left to the options; the members are booleans, and
                // CreateObjectInfo combines them with the creator and the handler.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ZenvoMex.Domain.Topology.TopologyOptions>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            // As with TimelineResource, this is stamped on both branches before the info is
            // returned.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes the six boolean members. None is marked required or given nullability flags,
        /// so any subset of them may be absent from input.
        /// </summary>
        private static JsonPropertyInfo[] TopologyOptionsPropInit(JsonSerializerOptions options)
        {
            // Six slots, one for each flag, filled below in the same order as the constructor
            // positions.
            var properties = new JsonPropertyInfo[6];
            // As with the string members, the setter throws and is bypassed on read; when the
            // serializer writes through metadata, it uses only the getter.
            var info0 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Topology.TopologyOptions),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Topology.TopologyOptions)obj).GroupPods,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GroupPods",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Topology.TopologyOptions).GetProperty("GroupPods", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Converter is null, so the bool converter comes from the options passed in.
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Topology.TopologyOptions),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Topology.TopologyOptions)obj).ShowReplicaSets,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShowReplicaSets",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Topology.TopologyOptions).GetProperty("ShowReplicaSets", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Topology.TopologyOptions),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Topology.TopologyOptions)obj).ShowNodes,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShowNodes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Topology.TopologyOptions).GetProperty("ShowNodes", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Topology.TopologyOptions),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Topology.TopologyOptions)obj).ShowServiceAccounts,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShowServiceAccounts",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Topology.TopologyOptions).GetProperty("ShowServiceAccounts", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Topology.TopologyOptions),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Topology.TopologyOptions)obj).ShowNetworkPolicies,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShowNetworkPolicies",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Topology.TopologyOptions).GetProperty("ShowNetworkPolicies", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Topology.TopologyOptions),
                Converter = null,
                Getter = static obj => ((global::ZenvoMex.Domain.Topology.TopologyOptions)obj).ShowConfiguration,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShowConfiguration",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Topology.TopologyOptions).GetProperty("ShowConfiguration", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Slot 5 is the last index of the six-element array.
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            // Returns the flags in constructor-position order.
            return properties;
        }
        /// <summary>
        /// Fast-path writer for TopologyOptions. A null value becomes a JSON null; otherwise all
        /// six flags are written as JSON booleans in a fixed order, false values included, so a
        /// non-null object always produces six members.
        /// </summary>
        private void TopologyOptionsSerializeHandler(Utf8JsonWriter writer, global::ZenvoMex.Domain.Topology.TopologyOptions value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            // The property names come from the PropName_ fields, so they must stay in step with
            // the PropertyName entries for written output to be read back into the same flags.
            writer.WriteStartObject();
            writer.WriteBoolean(PropName_groupPods, value.GroupPods);
            writer.WriteBoolean(PropName_showReplicaSets, value.ShowReplicaSets);
            writer.WriteBoolean(PropName_showNodes, value.ShowNodes);
            writer.WriteBoolean(PropName_showServiceAccounts, value.ShowServiceAccounts);
            writer.WriteBoolean(PropName_showNetworkPolicies, value.ShowNetworkPolicies);
            writer.WriteBoolean(PropName_showConfiguration, value.ShowConfiguration);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Positions 0 to 5 line up with the args indexes cast in the TopologyOptions creator. All
        /// six are non-nullable bools, so a JSON null for any flag fails to convert to bool and
        /// throws.
        /// </summary>
        private static JsonParameterInfoValues[] TopologyOptionsCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "GroupPods",
                ParameterType = typeof(bool),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ShowReplicaSets",
                ParameterType = typeof(bool),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ShowNodes",
                ParameterType = typeof(bool),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ShowServiceAccounts",
                ParameterType = typeof(bool),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ShowNetworkPolicies",
                ParameterType = typeof(bool),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ShowConfiguration",
                ParameterType = typeof(bool),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };
        
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::ZenvoMex.Domain.Topology.TopologyResource> TopologyResource
        {
            // Cached in the same way as the other getters; the metadata returned is whatever the
            // options resolve for TopologyResource.
            get => _TopologyResource ??= (JsonTypeInfo<global::ZenvoMex.Domain.Topology.TopologyResource>)Options.GetTypeInfo(typeof(global::ZenvoMex.Domain.Topology.TopologyResource));
        }
        /// <summary>
        /// Constructor-parameter metadata for a type built from Focus, Options and TopToBottom
        /// members, which are also set through an object initializer. Focus, a TopologyResource, is
        /// the only nullable entry. Options, a TopologyOptions, is not nullable. TopToBottom is a
        /// bool, so it takes false when missing.
        /// </summary>
        private static JsonParameterInfoValues[] TopologySessionTabCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // The Position values select args indexes: Focus at 0, Options at 1 and
                // TopToBottom at 2.
                Name = "Focus",
                ParameterType = typeof(global::ZenvoMex.Domain.Topology.TopologyResource),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Options",
                ParameterType = typeof(global::ZenvoMex.Domain.Topology.TopologyOptions),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "TopToBottom",
                ParameterType = typeof(bool),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };
    }
}
#pragma warning restore
