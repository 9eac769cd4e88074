using System.Text.Json;
using System.Text.Json.Serialization;
using Solvodor.Crypto.NativeHost;
using Solvodor.Crypto.NativeHost.Protocol;
using Microsoft.Extensions.Logging;
namespace Solvodor.Crypto.NativeHost.Protocol;

// ---------------------------------------------------------------------------
// Message Models
// ---------------------------------------------------------------------------

public sealed record CryptoRequest(
    [property: JsonPropertyName("requestId")] string RequestId,
    [property: JsonPropertyName("action")] string Action,
    [property: JsonPropertyName("params")] JsonElement? Params,
    [property: JsonPropertyName("_senderOrigin")] string? SenderOrigin = null);

/// <summary>
/// Every reply echoes the caller's RequestId, so a response can be matched to its request.
/// </summary>
public sealed class CryptoResponse
{
    /// <summary>
    /// Defaults to an empty string so the serialized requestId is never null.
    /// </summary>
    [JsonPropertyName("requestId")] public string RequestId { get; init; } = "";
    [JsonPropertyName("success")] public bool Success { get; init; }
    /// <summary>
    /// Declared as object, so System.Text.Json writes it using the runtime type of the value.
    /// </summary>
    [JsonPropertyName("data")] public object? Data { get; init; }
    [JsonPropertyName("error")] public string? Error { get; init; }

    /// <summary>
    /// A success reply leaves Error null.
    /// </summary>
    public static CryptoResponse Ok(string requestId, object? data) =>
        new() { RequestId = requestId, Success = true, Data = data };

    /// <summary>
    /// A failure reply leaves Data null, so only the error text reaches the caller.
    /// </summary>
    public static CryptoResponse Fail(string requestId, string error) =>
        new() { RequestId = requestId, Success = false, Error = error };
}

/// <summary>
/// Members left out of the JSON take these defaults: not detached, and no TSP URL, PIN or device
/// id.
/// </summary>
public sealed record SignParams(
    [property: JsonPropertyName("thumbprint")] string Thumbprint,
    [property: JsonPropertyName("data")] string DataBase64,
    [property: JsonPropertyName("format")] string Format,
    [property: JsonPropertyName("detached")] bool Detached = false,
    [property: JsonPropertyName("tspUrl")] string? TspUrl = null,
    [property: JsonPropertyName("pin")] string? Pin = null,
    [property: JsonPropertyName("deviceId")] string? DeviceId = null
);

/// <summary>
/// Data is optional. Format falls back to "PKCS7" when the request omits it.
/// </summary>
public sealed record VerifyParams(
    [property: JsonPropertyName("signature")] string SignatureBase64,
    [property: JsonPropertyName("data")] string? DataBase64 = null,
    [property: JsonPropertyName("format")] string Format = "PKCS7"
);

public sealed record SignRawParams(
    [property: JsonPropertyName("thumbprint")] string Thumbprint,
    [property: JsonPropertyName("data")] string DataBase64,
    [property: JsonPropertyName("pin")] string? Pin = null,
    [property: JsonPropertyName("deviceId")] string? DeviceId = null
);

/// <summary>
/// Pin may be absent, in which case it stays null.
/// </summary>
public sealed record SetTokenPinParams(
    [property: JsonPropertyName("thumbprint")] string Thumbprint,
    [property: JsonPropertyName("pin")] string? Pin = null
);
