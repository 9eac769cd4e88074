/*
 * Defines the JSON contract the host speaks, made up of a request envelope, one parameter record
 * per action, a response envelope and result DTOs, together with the loop that carries framed
 * messages. RunAsync reads a length-prefixed frame, HandleFrameAsync deserializes it into a
 * CryptoRequest and passes it to CryptoRequestHandler, and the resulting CryptoResponse is
 * serialized and written back with its own length prefix before the next frame is read. Requests
 * are therefore handled one at a time, in arrival order. Any exception during handling becomes a
 * failed response instead of ending the loop.
 */
using System.Buffers.Binary;
using System.Text.Json;
using System.Text.Json.Serialization;
using Solvodor.Crypto.NativeHost;
using Solvodor.Crypto.NativeHost.Protocol;
using Microsoft.Extensions.Logging;
using Bootstrap;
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
/// Ok sets Success with Data and Fail clears it with Error, so the flag always matches which
/// payload is filled; RequestId echoes the request's id.
/// </summary>
public sealed class CryptoResponse
{
    /// <summary>
    /// Stays empty when a failure happens before the request's id could be read.
    /// </summary>
    [JsonPropertyName("requestId")] public string RequestId { get; init; } = "";
    [JsonPropertyName("success")] public bool Success { get; init; }
    /// <summary>
    /// Declared as object, so the serializer writes whatever runtime type the handler put here.
    /// </summary>
    [JsonPropertyName("data")] public object? Data { get; init; }
    [JsonPropertyName("error")] public string? Error { get; init; }

    public static CryptoResponse Ok(string requestId, object? data) =>
        new() { RequestId = requestId, Success = true, Data = data };

    public static CryptoResponse Fail(string requestId, string error) =>
        new() { RequestId = requestId, Success = false, Error = error };
}

/// <summary>
/// Several JSON names differ from the property names, such as "data" filling DataBase64; absent
/// optional fields take the defaults shown.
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
/// Without a "format" field the format is "PKCS7", and "data" may be left out.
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

public sealed record SetTokenPinParams(
    [property: JsonPropertyName("thumbprint")] string Thumbprint,
    [property: JsonPropertyName("pin")] string? Pin = null
);

/// <summary>
/// Its only field is optional, so an empty params object still deserializes.
/// </summary>
public sealed record InitParams(
    [property: JsonPropertyName("licenseToken")] string? LicenseToken = null
);

public sealed record GetCertificateInfoParams(
    [property: JsonPropertyName("thumbprint")] string Thumbprint,
    [property: JsonPropertyName("deviceId")] string? DeviceId = null
);

public sealed record EncryptParams(
    [property: JsonPropertyName("thumbprint")] string Thumbprint,
    [property: JsonPropertyName("data")] string DataBase64
);

public sealed record DecryptParams(
    [property: JsonPropertyName("thumbprint")] string Thumbprint,
    [property: JsonPropertyName("data")] string DataBase64,
    [property: JsonPropertyName("pin")] string? Pin = null,
    [property: JsonPropertyName("deviceId")] string? DeviceId = null
);

public sealed record LoadPfxParams(
    [property: JsonPropertyName("pfx")] string PfxBase64,
    [property: JsonPropertyName("password")] string Password
);

public sealed record GetTokensParams(
    [property: JsonPropertyName("pkcs11Library")] string Pkcs11Library
);

// ---------------------------------------------------------------------------
// Response DTOs
// ---------------------------------------------------------------------------

public sealed class CertificateDto
{
    [JsonPropertyName("thumbprint")] public string Thumbprint { get; init; } = "";
    [JsonPropertyName("subject")] public string Subject { get; init; } = "";
    [JsonPropertyName("issuer")] public string Issuer { get; init; } = "";
    [JsonPropertyName("serialNumber")] public string SerialNumber { get; init; } = "";
    [JsonPropertyName("validFrom")] public string ValidFrom { get; init; } = "";
    [JsonPropertyName("validTo")] public string ValidTo { get; init; } = "";
    [JsonPropertyName("hasPrivateKey")] public bool HasPrivateKey { get; init; }
    /// <summary>
    /// The three array properties default to empty arrays, so they serialize as [] rather than null
    /// when never set.
    /// </summary>
    [JsonPropertyName("keyUsage")] public string[] KeyUsage { get; init; } = [];
    [JsonPropertyName("extendedKeyUsage")] public string[] ExtendedKeyUsage { get; init; } = [];
    [JsonPropertyName("extensionOids")] public string[] ExtensionOids { get; init; } = [];
    [JsonPropertyName("source")] public string Source { get; init; } = "";
    [JsonPropertyName("deviceId")] public string? DeviceId { get; init; }
    [JsonPropertyName("subjectAltName")] public string? SubjectAltName { get; init; }
    [JsonPropertyName("keyAlgorithm")] public string KeyAlgorithm { get; init; } = "";
    [JsonPropertyName("keySize")] public int KeySize { get; init; }
    [JsonPropertyName("certBase64")] public string CertBase64 { get; init; } = "";
}

public sealed class TokenInfoDto
{
    /// <summary>
    /// Slot ids are unsigned 64-bit values, matching the width of the numbers the token layer
    /// reports.
    /// </summary>
    [JsonPropertyName("slotId")] public ulong SlotId { get; init; }
    [JsonPropertyName("label")] public string Label { get; init; } = "";
    [JsonPropertyName("manufacturer")] public string Manufacturer { get; init; } = "";
    [JsonPropertyName("model")] public string Model { get; init; } = "";
    [JsonPropertyName("serialNumber")] public string SerialNumber { get; init; } = "";
    [JsonPropertyName("loginRequired")] public bool LoginRequired { get; init; }
}

public sealed class VerifyResultDto
{
    [JsonPropertyName("valid")] public bool Valid { get; init; }
    [JsonPropertyName("signerSubject")] public string? SignerSubject { get; init; }
    [JsonPropertyName("signingTime")] public string? SigningTime { get; init; }
    [JsonPropertyName("message")] public string? Message { get; init; }
    [JsonPropertyName("hasTimestamp")] public bool HasTimestamp { get; init; }
    [JsonPropertyName("tspTime")] public string? TspTime { get; init; }
    [JsonPropertyName("tspSerial")] public string? TspSerial { get; init; }
    [JsonPropertyName("tspIssuer")] public string? TspIssuer { get; init; }
    [JsonPropertyName("tspPolicyOid")] public string? TspPolicyOid { get; init; }
}

// ---------------------------------------------------------------------------
// Host
// ---------------------------------------------------------------------------

/// <summary>
/// Browser native-messaging loop on stdin/stdout: each frame is a 4-byte little-endian length,
/// then that many bytes of UTF-8 JSON. One request frame gets one response frame.
/// </summary>
public sealed class NativeMessagingHost(CryptoRequestHandler handler, ILogger<NativeMessagingHost> logger)
{
    /// <summary>Returns when stdin ends.</summary>
    public async Task RunAsync()
    {
        // Raw byte streams are used because the length prefix is binary and must not pass through
        // a text encoder.
        await using var input = Console.OpenStandardInput();
        await using var output = Console.OpenStandardOutput();
        // The loop ends when ReadFrameAsync returns null, either because stdin has closed or
        // because a frame was cut short.
        while (await ReadFrameAsync(input) is { } frame)
        {
            var response = await HandleFrameAsync(frame);
            // No options are passed, so JSON names come from the JsonPropertyName attributes.
            var json = JsonSerializer.SerializeToUtf8Bytes(response);
            var header = new byte[4];
            // Example: a 27-byte response body gets the header bytes 1B 00 00 00.
            BinaryPrimitives.WriteInt32LittleEndian(header, json.Length);
            await output.WriteAsync(header);
            await output.WriteAsync(json);
            // Flushing after each frame lets the reader receive the response without waiting for
            // more output.
            await output.FlushAsync();
        }
    }

    private async Task<CryptoResponse> HandleFrameAsync(byte[] frame)
    {
        // Declared before the try so the catch can report it; it stays empty when deserialization
        // fails.
        string requestId = "";
        try
        {
            // Deserialize yields null for the JSON literal null, and that case is turned into an
            // exception so it takes the same failure path as malformed input.
            var request = JsonSerializer.Deserialize<CryptoRequest>(frame)
                ?? throw new JsonException("Empty request");
            // Covers a request whose JSON has no requestId, which leaves the property null.
            requestId = request.RequestId ?? "";
            // No cancellation is used, so each request runs to completion before the next frame is
            // read.
            return await handler.HandleRequestAsync(request, CancellationToken.None);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Request {RequestId} failed", requestId);
            return CryptoResponse.Fail(requestId, ex.Message);
        }
    }

    /// <summary>Reads one frame, or null when stdin ends.</summary>
    private static async Task<byte[]?> ReadFrameAsync(Stream input)
    {
        var header = new byte[4];
        // With throwOnEndOfStream false, the read returns fewer bytes at end of input instead of
        // throwing; fewer than four means there is no further frame.
        if (await input.ReadAtLeastAsync(header, 4, throwOnEndOfStream: false) < 4)
            return null;
        // The buffer is sized exactly to the declared length. Example: header bytes 10 00 00 00
        // give a 16-byte buffer.
        var frame = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
        // A body shorter than its declared length is treated as end of input. A zero-length frame
        // returns an empty array, which then fails to deserialize and produces a Fail response
        // with an empty id.
        return await input.ReadAtLeastAsync(frame, frame.Length, throwOnEndOfStream: false) < frame.Length ? null : frame;
    }
}
