/*
 * Supplies System.Text.Json metadata for ZenvoMex editor sessions and their tab records. Each type
 * has a public property that fetches its JsonTypeInfo from Options on first read and keeps it in a
 * private field. Each type also has a Create_ method that builds that metadata. The bool,
 * Guid-like and enum types use stock converters. EditorSession<TelnerixTab> is handled by a
 * converter expanded from EditorSessionJsonConverterFactory. The tab records are described
 * property by property, are built on read through a parameterized creator that fills their
 * init-only members, and are written by a handler that emits a fixed object shape. Every
 * JsonTypeInfo built here records this context as its OriginatingResolver.
 */
#pragma warning disable
namespace ZenvoMex.Infrastructure.Sessions
{
    using global::Jalronor.Sdk.Desktop.Sessions;
    using global::ZenvoMex.Domain.Metrics;
    using global::ZenvoMex.Domain.Sessions;
    using System;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Converters;
    using System.Text.Json.Serialization.Metadata;
    
    /// <summary>
    /// Source-generated JSON context for ZenvoMex editor sessions. Uses Web defaults
    /// plus the shared <see cref="NamespaceChoiceJsonConverter"/> and covers every tab type.
    /// </summary>
    [JsonSourceGenerationOptions(JsonSerializerDefaults.Web, Converters = new System.Type[] {
            typeof(global::ZenvoMex.Infrastructure.Sessions.NamespaceChoiceJsonConverter)})]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.TelnerixSession))]
    [JsonSerializable(typeof(global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::ZenvoMex.Domain.Sessions.TelnerixTab>))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.KindSessionTab))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.ManifestSessionTab))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.NewManifestSessionTab))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.OverviewSessionTab))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.MetricsSessionTab))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.TopologySessionTab))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.DashboardSessionTab))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Sessions.TimelineSessionTab))]
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.15.3008")]
    internal sealed partial class TelnerixSessionJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        
        // There is one cache field per type. Each stays null until its matching public property is
        // first read, and from then on it holds the JsonTypeInfo that Options returned.
        private JsonTypeInfo<bool> _Boolean;
        
        private JsonTypeInfo<EditorSession<TelnerixTab>> _EditorSessionTelnerixTab;
        
        private JsonTypeInfo<global::ZenvoMex.Domain.Metrics.UsageWindow> _UsageWindow;
        
        private JsonTypeInfo<DashboardSessionTab> _DashboardSessionTab;
        
        private JsonTypeInfo<KindSessionTab> _KindSessionTab;
        
        private JsonTypeInfo<TelnerixSession> _TelnerixSession;
        
        private JsonTypeInfo<TelnerixTab> _TelnerixTab;
        
        private JsonTypeInfo<ManifestSessionTab> _ManifestSessionTab;
        
        private JsonTypeInfo<MetricsSessionTab> _MetricsSessionTab;
        
        private JsonTypeInfo<NamespaceChoice> _NamespaceChoice;
        
        private JsonTypeInfo<NewManifestSessionTab> _NewManifestSessionTab;
        
        private JsonTypeInfo<OverviewSessionTab> _OverviewSessionTab;
        
        private JsonTypeInfo<global::ZenvoMex.Domain.Sessions.TimelineFilters> _TimelineFilters;
        
        private JsonTypeInfo<TimelineSessionTab> _TimelineSessionTab;
        
        private JsonTypeInfo<TopologySessionTab> _TopologySessionTab;
        
        private JsonTypeInfo<global::ZenvoMex.Domain.Timeline.TimelineResource> _TimelineResource;
        
        private JsonTypeInfo<global::ZenvoMex.Domain.Topology.TopologyOptions> _TopologyOptions;
        
        private JsonTypeInfo<global::ZenvoMex.Domain.Topology.TopologyResource> _TopologyResource;
        
        private JsonTypeInfo<System.DateTimeOffset> _DateTimeOffset;
        
        private JsonTypeInfo<System.Nullable<System.DateTimeOffset>> _NullableDateTimeOffset;
        
        private JsonTypeInfo<System.Guid> _Guid;
        
        private JsonTypeInfo<string> _String;
        
        // These binding flags are used by the attribute-provider lambdas below. They make
        // GetConstructor and GetProperty match instance members whether public or not; static
        // members are never matched.
        private const global::System.Reflection.BindingFlags InstanceMemberBindingFlags = (global::System.Reflection.BindingFlags.Instance | (global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic));
        
        public JsonTypeInfo<bool> Boolean
        {
            get
            {
                // On first read the ?? finds the field null, asks Options for the bool metadata,
                // casts it to the generic form and stores it. Later reads return the stored
                // instance without going back to Options.
                return (this._Boolean ?? (this._Boolean = ((JsonTypeInfo<bool>)(this.Options.GetTypeInfo(typeof(bool))))));
            }
        }
        
        private JsonTypeInfo<bool> Create_Boolean(JsonSerializerOptions options)
        {
            // Metadata from TryGetTypeInfoForRuntimeCustomConverter is kept when that call
            // succeeds. Only when it returns false is the stock Boolean converter wrapped as value
            // metadata.
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<bool>(options, JsonMetadataServices.BooleanConverter);
            }
            // This is set on both branches, so metadata from either path names this context as the
            // resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        public JsonTypeInfo<EditorSession<TelnerixTab>> EditorSessionTelnerixTab
        {
            get
            {
                // This uses the same lazy pattern as Boolean: it resolves once through Options,
                // then reuses the field.
                return (this._EditorSessionTelnerixTab ?? (this._EditorSessionTelnerixTab = ((JsonTypeInfo<EditorSession<TelnerixTab>>)(this.Options.GetTypeInfo(typeof(EditorSession<TelnerixTab>))))));
            }
        }
        
        private JsonTypeInfo<EditorSession<TelnerixTab>> Create_EditorSessionTelnerixTab(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<EditorSession<TelnerixTab>>(options, out JsonTypeInfo<EditorSession<TelnerixTab>> jsonTypeInfo))
            {
                // The whole session is treated as one value. EditorSessionJsonConverterFactory is
                // expanded for the closed type EditorSession<TelnerixTab> against these options,
                // and the resulting converter does all the reading and writing, so no per-property
                // list is built for the session.
                JsonConverter converter = ExpandConverter(typeof(EditorSession<TelnerixTab>), new EditorSessionJsonConverterFactory(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<EditorSession<TelnerixTab>>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        public JsonTypeInfo<global::ZenvoMex.Domain.Metrics.UsageWindow> UsageWindow
        {
            get
            {
                return (this._UsageWindow ?? (this._UsageWindow = ((JsonTypeInfo<global::ZenvoMex.Domain.Metrics.UsageWindow>)(this.Options.GetTypeInfo(typeof(global::ZenvoMex.Domain.Metrics.UsageWindow))))));
            }
        }
        
        private JsonTypeInfo<global::ZenvoMex.Domain.Metrics.UsageWindow> Create_UsageWindow(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZenvoMex.Domain.Metrics.UsageWindow>(options, out JsonTypeInfo<global::ZenvoMex.Domain.Metrics.UsageWindow> jsonTypeInfo))
            {
                // UsageWindow is an enum, so its metadata wraps the converter that
                // GetEnumConverter builds from these options. Any enum settings carried by the
                // options therefore apply here.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::ZenvoMex.Domain.Metrics.UsageWindow>(options, JsonMetadataServices.GetEnumConverter<global::ZenvoMex.Domain.Metrics.UsageWindow>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        public JsonTypeInfo<DashboardSessionTab> DashboardSessionTab
        {
            get
            {
                return (this._DashboardSessionTab ?? (this._DashboardSessionTab = ((JsonTypeInfo<DashboardSessionTab>)(this.Options.GetTypeInfo(typeof(DashboardSessionTab))))));
            }
        }
        
        private JsonTypeInfo<DashboardSessionTab> Create_DashboardSessionTab(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<DashboardSessionTab>(options, out JsonTypeInfo<DashboardSessionTab> jsonTypeInfo))
            {
                // ObjectCreator is null, so a read cannot start from an empty instance. The
                // deserializer first collects the constructor arguments and then calls the
                // parameterized creator. That creator runs the parameterless constructor and sets
                // the init-only Dashboard from args[0]. For example, JSON whose dashboard member
                // holds a Guid string puts that Guid in args[0], and the new tab receives it.
                JsonObjectInfoValues<DashboardSessionTab> objectInfo = new JsonObjectInfoValues<DashboardSessionTab>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = new System.Func<object[], global::ZenvoMex.Domain.Sessions.DashboardSessionTab>((object[] args) => new global::ZenvoMex.Domain.Sessions.DashboardSessionTab() { Dashboard = (System.Guid)args[0] }),
                    PropertyMetadataInitializer = (JsonSerializerContext _) => DashboardSessionTabPropInit(options),
                    ConstructorParameterMetadataInitializer = DashboardSessionTabCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(DashboardSessionTab).GetConstructor(InstanceMemberBindingFlags, binder: null, [], null),
                    SerializeHandler = DashboardSessionTabSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ZenvoMex.Domain.Sessions.DashboardSessionTab>(options, objectInfo);
                // A null NumberHandling on the type leaves number handling to the options.
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        private static JsonPropertyInfo[] DashboardSessionTabPropInit(JsonSerializerOptions options)
        {
            // The array has three entries: Dashboard, then Key as seen from DashboardSessionTab,
            // then Key as declared on TelnerixTab.
            var properties = new JsonPropertyInfo[3];
            var info0 = new JsonPropertyInfoValues<System.Guid>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.DashboardSessionTab),
                Converter = null,
                Getter = static (obj) => ((global::ZenvoMex.Domain.Sessions.DashboardSessionTab)obj).Dashboard,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Dashboard",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.DashboardSessionTab).GetProperty("Dashboard", InstanceMemberBindingFlags, binder: null, typeof(global::System.Guid), [], null)
            };
            // The Setter above throws because Dashboard is init-only. On read, its value reaches
            // the object only through the constructor-parameter path described by
            // DashboardSessionTabCtorParamInit.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<System.Guid>(options, info0);
            // Because Dashboard is required, reading JSON that lacks the dashboard member fails
            // with a JsonException instead of leaving Dashboard at its default Guid.
            properties[0].IsRequired = true;
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.DashboardSessionTab),
                Converter = null,
                Getter = static (obj) => ((TelnerixTab)(global::ZenvoMex.Domain.Sessions.DashboardSessionTab)obj).Key,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.DashboardSessionTab).GetProperty("Key", InstanceMemberBindingFlags, binder: null, typeof(string), [], null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // Key has no setter, so it is only written and is skipped on read. The derived-type
            // and base-type entries read the same value through a cast to TelnerixTab.
            properties[1].IsGetNullable = false;
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab),
                Converter = null,
                Getter = static (obj) => ((global::ZenvoMex.Domain.Sessions.TelnerixTab)obj).Key,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab).GetProperty("Key", InstanceMemberBindingFlags, binder: null, typeof(string), [], null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            // Both Key entries have IsGetNullable set to false. When the options respect nullable
            // annotations, writing a tab whose Key is null throws; otherwise this flag changes
            // nothing.
            properties[2].IsGetNullable = false;
            return properties;
        }
        
        // Writes the tab directly and does not walk the property list. A null tab becomes a JSON
        // null. Any other tab becomes an object with exactly two members in fixed order, Dashboard
        // then Key, so Key appears once even though the metadata describes it twice.
        private void DashboardSessionTabSerializeHandler(Utf8JsonWriter writer, DashboardSessionTab value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            // The Guid overload of WriteString emits the Guid as a quoted string in its standard
            // hyphenated form.
            writer.WriteString(PropName_dashboard, value.Dashboard);
            // The cast to TelnerixTab reads Key through the base type, the same way the third
            // metadata entry does.
            writer.WriteString(PropName_key, ((global::ZenvoMex.Domain.Sessions.TelnerixTab)value).Key);
            writer.WriteEndObject();
        }
        
        private static JsonParameterInfoValues[] DashboardSessionTabCtorParamInit()
        {
            return [
                new JsonParameterInfoValues
                {
                    // The name matches the property name as it stands, and Position 0 ties this
                    // entry to args[0] in the creator. IsMemberInitializer marks the value as
                    // assigned by an object initializer rather than passed to a real constructor
                    // parameter.
                    Name = "Dashboard",
                    ParameterType = typeof(System.Guid),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true
                }
            ];
        }
        
        public JsonTypeInfo<KindSessionTab> KindSessionTab
        {
            get
            {
                // This uses the same lazy pattern: the first read resolves through Options, and
                // later reads return the cached field.
                return (this._KindSessionTab ?? (this._KindSessionTab = ((JsonTypeInfo<KindSessionTab>)(this.Options.GetTypeInfo(typeof(KindSessionTab))))));
            }
        }
        
        private JsonTypeInfo<KindSessionTab> Create_KindSessionTab(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<KindSessionTab>(options, out JsonTypeInfo<KindSessionTab> jsonTypeInfo))
            {
                // This mirrors DashboardSessionTab. Kind is init-only, so reads go through the
                // parameterized creator, which calls the parameterless constructor and then sets
                // Kind from args[0].
                JsonObjectInfoValues<KindSessionTab> objectInfo = new JsonObjectInfoValues<KindSessionTab>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = new System.Func<object[], global::ZenvoMex.Domain.Sessions.KindSessionTab>((object[] args) => new global::ZenvoMex.Domain.Sessions.KindSessionTab() { Kind = (string)args[0] }),
                    PropertyMetadataInitializer = (JsonSerializerContext _) => KindSessionTabPropInit(options),
                    ConstructorParameterMetadataInitializer = KindSessionTabCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(KindSessionTab).GetConstructor(InstanceMemberBindingFlags, binder: null, [], null),
                    SerializeHandler = KindSessionTabSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ZenvoMex.Domain.Sessions.KindSessionTab>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        private static JsonPropertyInfo[] KindSessionTabPropInit(JsonSerializerOptions options)
        {
            // The layout matches the dashboard tab: Kind first, then the two views of Key.
            var properties = new JsonPropertyInfo[3];
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.KindSessionTab),
                Converter = null,
                Getter = static (obj) => ((global::ZenvoMex.Domain.Sessions.KindSessionTab)obj).Kind,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.KindSessionTab).GetProperty("Kind", InstanceMemberBindingFlags, binder: null, typeof(string), [], null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Because Kind is required, JSON without a kind member fails to deserialize.
            properties[0].IsRequired = true;
            // Kind is also non-nullable for both get and set. When the options respect nullable
            // annotations, a JSON null for kind is rejected on read and a null Kind fails on
            // write.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.KindSessionTab),
                Converter = null,
                Getter = static (obj) => ((TelnerixTab)(global::ZenvoMex.Domain.Sessions.KindSessionTab)obj).Key,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.KindSessionTab).GetProperty("Key", InstanceMemberBindingFlags, binder: null, typeof(string), [], null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // The Key entries carry no setter and no required flag, so a key member in incoming
            // JSON is not applied to the tab.
            properties[1].IsGetNullable = false;
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = true,
                DeclaringType = typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab),
                Converter = null,
                Getter = static (obj) => ((global::ZenvoMex.Domain.Sessions.TelnerixTab)obj).Key,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZenvoMex.Domain.Sessions.TelnerixTab).GetProperty("Key", InstanceMemberBindingFlags, binder: null, typeof(string), [], null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            return properties;
        }
        
        // Uses the same fixed shape as the dashboard handler: Kind first, then Key read through
        // TelnerixTab, and a null tab is written as JSON null. For example, a tab with Kind
        // "Deployment" and Key "k1" yields an object whose first string member is Deployment and
        // whose second is k1.
        private void KindSessionTabSerializeHandler(Utf8JsonWriter writer, KindSessionTab value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteString(PropName_kind, value.Kind);
            writer.WriteString(PropName_key, ((global::ZenvoMex.Domain.Sessions.TelnerixTab)value).Key);
            writer.WriteEndObject();
        }
        
        private static JsonParameterInfoValues[] KindSessionTabCtorParamInit()
        {
            return [
                new JsonParameterInfoValues
                {
                    // IsNullable set to false here agrees with the non-nullable set flag on the
                    // Kind property, so both the constructor path and the property metadata treat
                    // Kind as non-null.
                    Name = "Kind",
                    ParameterType = typeof(string),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true
                }
            ];
        }
        
        public JsonTypeInfo<TelnerixSession> TelnerixSession
        {
            get
            {
                // The root session type is resolved lazily through Options and cached in
                // _TelnerixSession, like the other properties.
                return (this._TelnerixSession ?? (this._TelnerixSession = ((JsonTypeInfo<TelnerixSession>)(this.Options.GetTypeInfo(typeof(TelnerixSession))))));
            }
        }
    }
}
