/*
 * Supplies System.Text.Json serialization metadata for three OzMcp types: the initialize result,
 * the list-tools request parameters and the list-tools result. For each type, a Create_ method
 * builds a JsonTypeInfo from three parts: how to construct the object, a property initializer
 * listing each property's getter, setter and JSON name, and a serialize handler. Public properties
 * cache each type info lazily, and the cache is filled through Options.GetTypeInfo. Every Create_
 * method sets this context as the originating resolver, whichever branch produced the info. The
 * serialize handlers write JSON directly, skipping null members, and nested members go through
 * other handlers or type infos of the same context.
 */
#nullable enable
#pragma warning disable CS0618 // Type or member is obsolete

namespace Ozeki;

internal partial class OzMcpJsonSerializerContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpInitializeResult> Create_OzMcpInitializeResult(System.Text.Json.JsonSerializerOptions options)
    {
        // A metadata object is built below only when this helper returns false. When it returns
        // true, the type info it supplied is used as is and only receives the resolver assignment
        // after the if block.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ozeki.OzMcpInitializeResult>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpInitializeResult> jsonTypeInfo))
        {
            // There is no parameterless creator, so deserialization goes through the parameterized
            // creator. Values for protocolVersion, capabilities and serverInfo are gathered into
            // args at positions 0, 1 and 2, as declared in OzMcpInitializeResultCtorParamInit.
            // Instructions and _meta are then applied through their setters.
            System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Ozeki.OzMcpInitializeResult> objectInfo = new()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::Ozeki.OzMcpInitializeResult(){ ProtocolVersion = (string)args[0], Capabilities = (global::Ozeki.OzMcpServerCapabilities)args[1], ServerInfo = (global::Ozeki.OzMcpImplementation)args[2] },
                PropertyMetadataInitializer = _ => OzMcpInitializeResultPropInit(options),
                ConstructorParameterMetadataInitializer = OzMcpInitializeResultCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpInitializeResult).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, System.Array.Empty<System.Type>(), modifiers: null),
                SerializeHandler = OzMcpInitializeResultSerializeHandler
            };

            // NumberHandling is set to null so the type inherits number handling from options
            // rather than overriding it.
            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Ozeki.OzMcpInitializeResult>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // This assignment runs on both paths, so converter-supplied info is also tied to this
        // context.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Builds the five property descriptors in a fixed order: protocolVersion, capabilities,
    /// serverInfo, instructions and _meta. The first three are marked required and non-nullable,
    /// and the last two are optional.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OzMcpInitializeResultPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpInitializeResult),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpInitializeResult)obj).ProtocolVersion,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpInitializeResult)obj).ProtocolVersion = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ProtocolVersion",
            JsonPropertyName = "protocolVersion",
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpInitializeResult).GetProperty("ProtocolVersion", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(string), System.Array.Empty<System.Type>(), modifiers: null)
        };

        // CreatePropertyInfo binds the descriptor to options, so the string converter is taken
        // from those options because Converter is null.
        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        // With IsRequired set, deserializing a payload without protocolVersion fails rather than
        // leaving the property unset.
        properties[0].IsRequired = true;
        // The two nullability flags are enforced only when options respect nullable annotations.
        // In that case a null read from or written to this property is rejected.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        // The capabilities object is a nested type. Its own metadata is resolved through the same
        // options when this descriptor is bound.
        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Ozeki.OzMcpServerCapabilities>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpInitializeResult),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpInitializeResult)obj).Capabilities,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpInitializeResult)obj).Capabilities = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Capabilities",
            JsonPropertyName = "capabilities",
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpInitializeResult).GetProperty("Capabilities", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Ozeki.OzMcpServerCapabilities), System.Array.Empty<System.Type>(), modifiers: null)
        };

        // Required and non-nullable, like protocolVersion, so an initialize result without
        // capabilities does not deserialize.
        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Ozeki.OzMcpServerCapabilities>(options, info1);
        properties[1].IsRequired = true;
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Ozeki.OzMcpImplementation>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpInitializeResult),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpInitializeResult)obj).ServerInfo,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpInitializeResult)obj).ServerInfo = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ServerInfo",
            JsonPropertyName = "serverInfo",
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpInitializeResult).GetProperty("ServerInfo", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Ozeki.OzMcpImplementation), System.Array.Empty<System.Type>(), modifiers: null)
        };

        // serverInfo follows the same rules: it must be present, and null is rejected when options
        // respect nullable annotations.
        properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Ozeki.OzMcpImplementation>(options, info2);
        properties[2].IsRequired = true;
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;

        // instructions is a nullable string with no required or nullability flags, so it may be
        // absent or null in JSON.
        var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpInitializeResult),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpInitializeResult)obj).Instructions,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpInitializeResult)obj).Instructions = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Instructions",
            JsonPropertyName = "instructions",
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpInitializeResult).GetProperty("Instructions", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(string), System.Array.Empty<System.Type>(), modifiers: null)
        };

        properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);

        // _meta is declared on OzMcpResult, so the getter and setter cast the instance to
        // OzMcpResult rather than to OzMcpInitializeResult.
        var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Text.Json.Nodes.JsonObject?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpResult),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpResult)obj).Meta,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpResult)obj).Meta = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Meta",
            JsonPropertyName = "_meta",
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpResult).GetProperty("Meta", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(System.Text.Json.Nodes.JsonObject), System.Array.Empty<System.Type>(), modifiers: null)
        };

        // Left optional, so a payload without _meta leaves Meta at whatever value the object was
        // created with.
        properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Text.Json.Nodes.JsonObject?>(options, info4);

        return properties;
    }

    /// <summary>
    /// Writes members in a fixed order, omitting any whose value is null. For example, with
    /// ProtocolVersion "p" and Instructions and Meta both null, the output has protocolVersion,
    /// capabilities and serverInfo only. Nested objects are delegated to their own handlers.
    /// </summary>
    private void OzMcpInitializeResultSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Ozeki.OzMcpInitializeResult? value)
    {
        // A null instance becomes a JSON null literal rather than an empty object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // The getter is read once into a local, so the null check and the write see the same
        // value.
        var __value_ProtocolVersion = value.ProtocolVersion;
        // A null ProtocolVersion is skipped, not written as null, even though the property is
        // marked required for reading.
        if (__value_ProtocolVersion != null)
        {
            writer.WriteString(PropName_protocolVersion, __value_ProtocolVersion);
        }

        var __value_Capabilities = value.Capabilities;
        if (__value_Capabilities != null)
        {
            writer.WritePropertyName(PropName_capabilities);
            // Capabilities are written by their handler directly, without going back through
            // JsonSerializer.
            OzMcpServerCapabilitiesSerializeHandler(writer, __value_Capabilities);
        }

        var __value_ServerInfo = value.ServerInfo;
        if (__value_ServerInfo != null)
        {
            writer.WritePropertyName(PropName_serverInfo);
            OzMcpImplementationSerializeHandler(writer, __value_ServerInfo);
        }

        var __value_Instructions = value.Instructions;
        if (__value_Instructions != null)
        {
            writer.WriteString(PropName_instructions, __value_Instructions);
        }

        var __value_Meta = value.Meta;
        if (__value_Meta != null)
        {
            writer.WritePropertyName(PropName__meta);
            // Meta goes through JsonSerializer with this context's JsonObject type info, so the
            // JSON node tree is written as is under the _meta key.
            System.Text.Json.JsonSerializer.Serialize(writer, __value_Meta, JsonObject);
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Parameter descriptors for the parameterized creator. Each Position must match the args index
    /// the creator reads, and each Name must match the property it initializes.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OzMcpInitializeResultCtorParamInit() => new System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            // IsMemberInitializer marks each entry as an object-initializer member rather than a
            // real constructor parameter. The creator sets these members through an initializer
            // after a parameterless construction.
            Name = "ProtocolVersion",
            ParameterType = typeof(string),
            Position = 0,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Capabilities",
            ParameterType = typeof(global::Ozeki.OzMcpServerCapabilities),
            Position = 1,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "ServerInfo",
            ParameterType = typeof(global::Ozeki.OzMcpImplementation),
            Position = 2,
            IsNullable = false,
            IsMemberInitializer = true,
        },
    };
    /// <summary>
    /// The first read resolves the info through Options.GetTypeInfo, which leads back to this
    /// context, and stores it. Later reads return the stored instance.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpListToolsRequestParams> OzMcpListToolsRequestParams
    {
        get => _OzMcpListToolsRequestParams ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpListToolsRequestParams>)Options.GetTypeInfo(typeof(global::Ozeki.OzMcpListToolsRequestParams));
    }

    /// <summary>
    /// Unlike the initialize result, this type has a parameterless creator. Deserialization
    /// constructs an empty object and then applies each JSON member through its setter.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpListToolsRequestParams> Create_OzMcpListToolsRequestParams(System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ozeki.OzMcpListToolsRequestParams>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpListToolsRequestParams> jsonTypeInfo))
        {
            System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Ozeki.OzMcpListToolsRequestParams> objectInfo = new()
            {
                ObjectCreator = static () => new global::Ozeki.OzMcpListToolsRequestParams(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => OzMcpListToolsRequestParamsPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpListToolsRequestParams).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, System.Array.Empty<System.Type>(), modifiers: null),
                SerializeHandler = OzMcpListToolsRequestParamsSerializeHandler
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Ozeki.OzMcpListToolsRequestParams>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Both properties are inherited. Cursor comes from OzMcpPaginatedRequestParams and Meta from
    /// OzMcpRequestParams, so each accessor casts to its declaring type.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OzMcpListToolsRequestParamsPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpPaginatedRequestParams),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpPaginatedRequestParams)obj).Cursor,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpPaginatedRequestParams)obj).Cursor = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Cursor",
            JsonPropertyName = "cursor",
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpPaginatedRequestParams).GetProperty("Cursor", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(string), System.Array.Empty<System.Type>(), modifiers: null)
        };

        // Cursor is optional and nullable, so a request without a cursor deserializes with Cursor
        // left unset.
        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);

        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Text.Json.Nodes.JsonObject?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpRequestParams),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpRequestParams)obj).Meta,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpRequestParams)obj).Meta = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Meta",
            JsonPropertyName = "_meta",
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpRequestParams).GetProperty("Meta", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(System.Text.Json.Nodes.JsonObject), System.Array.Empty<System.Type>(), modifiers: null)
        };

        // _meta on the request side is declared on OzMcpRequestParams, not on OzMcpResult as in
        // the result types.
        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Text.Json.Nodes.JsonObject?>(options, info1);

        return properties;
    }

    /// <summary>
    /// Writes cursor and then _meta, omitting null members. Parameters with both members null
    /// serialize as an empty object, and Cursor "abc" with Meta null gives {"cursor":"abc"}.
    /// </summary>
    private void OzMcpListToolsRequestParamsSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Ozeki.OzMcpListToolsRequestParams? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        var __value_Cursor = value.Cursor;
        if (__value_Cursor != null)
        {
            writer.WriteString(PropName_cursor, __value_Cursor);
        }

        // Meta is serialized with the JsonObject type info of this context, the same way as in the
        // initialize result handler.
        var __value_Meta = value.Meta;
        if (__value_Meta != null)
        {
            writer.WritePropertyName(PropName__meta);
            System.Text.Json.JsonSerializer.Serialize(writer, __value_Meta, JsonObject);
        }

        writer.WriteEndObject();
    }
    /// <summary>
    /// Lazily cached like the other type-info properties, so repeated reads after the first return
    /// the same instance.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpListToolsResult> OzMcpListToolsResult
    {
        get => _OzMcpListToolsResult ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpListToolsResult>)Options.GetTypeInfo(typeof(global::Ozeki.OzMcpListToolsResult));
    }

    /// <summary>
    /// Follows the same pattern as the other Create_ methods: converter info when present,
    /// otherwise object metadata with a parameterless creator, then the resolver assignment.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpListToolsResult> Create_OzMcpListToolsResult(System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ozeki.OzMcpListToolsResult>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ozeki.OzMcpListToolsResult> jsonTypeInfo))
        {
            System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Ozeki.OzMcpListToolsResult> objectInfo = new()
            {
                ObjectCreator = static () => new global::Ozeki.OzMcpListToolsResult(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => OzMcpListToolsResultPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpListToolsResult).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, System.Array.Empty<System.Type>(), modifiers: null),
                SerializeHandler = OzMcpListToolsResultSerializeHandler
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Ozeki.OzMcpListToolsResult>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OzMcpListToolsResultPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        // Builds three descriptors: tools from OzMcpListToolsResult, NextCursor from
        // OzMcpPaginatedResult and _meta from OzMcpResult.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

        // The list of tools is typed as IList of OzMcpTool. Its element metadata comes from
        // options when this descriptor is bound.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Collections.Generic.IList<global::Ozeki.OzMcpTool>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpListToolsResult),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpListToolsResult)obj).Tools,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpListToolsResult)obj).Tools = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Tools",
            JsonPropertyName = "tools",
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpListToolsResult).GetProperty("Tools", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(System.Collections.Generic.IList<global::Ozeki.OzMcpTool>), System.Array.Empty<System.Type>(), modifiers: null)
        };

        // Tools is not required, so a payload without tools keeps the list the object was created
        // with.
        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Collections.Generic.IList<global::Ozeki.OzMcpTool>>(options, info0);
        // When options respect nullable annotations, a null tools value is rejected in both
        // directions.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        // JsonPropertyName is null here, so the JSON name is derived from "NextCursor" by the
        // options' naming policy. For example, a camel-case policy gives "nextCursor", and with no
        // policy the name stays "NextCursor".
        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpPaginatedResult),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpPaginatedResult)obj).NextCursor,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpPaginatedResult)obj).NextCursor = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "NextCursor",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpPaginatedResult).GetProperty("NextCursor", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(string), System.Array.Empty<System.Type>(), modifiers: null)
        };

        // NextCursor is optional and nullable. A missing cursor leaves the property unset, as in
        // the request parameters.
        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);

        // _meta is again read and written through OzMcpResult, the same as in the initialize
        // result descriptors.
        var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Text.Json.Nodes.JsonObject?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Ozeki.OzMcpResult),
            Converter = null,
            Getter = static obj => ((global::Ozeki.OzMcpResult)obj).Meta,
            Setter = static (obj, value) => ((global::Ozeki.OzMcpResult)obj).Meta = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Meta",
            JsonPropertyName = "_meta",
            AttributeProviderFactory = static () => typeof(global::Ozeki.OzMcpResult).GetProperty("Meta", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(System.Text.Json.Nodes.JsonObject), System.Array.Empty<System.Type>(), modifiers: null)
        };

        properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Text.Json.Nodes.JsonObject?>(options, info2);

        // The array order sets the member order used for this type's metadata.
        return properties;
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
