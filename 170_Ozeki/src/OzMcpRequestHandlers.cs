using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;

namespace Ozeki;

/// <summary>
/// The handlers of the request methods by method name. Set wraps a typed handler: it reads the
/// request's params into the handler's params class and writes its result back as JSON.
/// </summary>
internal class OzMcpRequestHandlers : Dictionary<string, Func<OzJsonRpcRequest, CancellationToken, ValueTask<JsonNode>>>
{
    public void Set<TParams, TResult>(string method,
        Func<TParams, OzJsonRpcRequest, CancellationToken, ValueTask<TResult>> handler,
        JsonTypeInfo<TParams> paramsTypeInfo, JsonTypeInfo<TResult> resultTypeInfo)
    {
        this[method] = async (request, cancellationToken) =>
        {
            TParams typedParams;
            try
            {
                typedParams = JsonSerializer.Deserialize(request.Params, paramsTypeInfo);
            }
            catch (JsonException ex)
            {
                throw new OzMcpProtocolException(OzMcpErrorCode.InvalidParams, $"Invalid params of '{method}': {ex.Message}", ex);
            }

            var result = await handler(typedParams, request, cancellationToken);
            return JsonSerializer.SerializeToNode(result, resultTypeInfo);
        };
    }
}
