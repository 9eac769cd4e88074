/*
 * Holds the claims read from a license token's JSON payload. Unset strings and arrays default to
 * empty, and an absent keyId stays "k1".
 */
using System.Text.Json.Serialization;

namespace Solvodor.Crypto.Core.Licensing;

public sealed record LicenseClaims
{
    [JsonPropertyName("customerId")]   public string   CustomerId   { get; init; } = "";
    [JsonPropertyName("customerName")] public string   CustomerName { get; init; } = "";
    /// <summary>Разрешённые origins (страницы, с которых клиент помнит ключ).</summary>
    [JsonPropertyName("allowedOrigins")] public string[] AllowedOrigins { get; init; } = [];
    [JsonPropertyName("features")]     public string[] Features     { get; init; } = [];
    [JsonPropertyName("expiresAt")]    public DateTime ExpiresAt    { get; init; }
    [JsonPropertyName("issuedAt")]     public DateTime IssuedAt     { get; init; }
    [JsonPropertyName("keyId")]        public string   KeyId        { get; init; } = "k1";

    /// <summary>
    /// Feature names match ignoring case, so "Export" and "export" count as the same feature.
    /// </summary>
    public bool HasFeature(string f) => Features.Contains(f, StringComparer.OrdinalIgnoreCase);
}
