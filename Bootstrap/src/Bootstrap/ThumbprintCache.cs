/*
 * Keeps a certificate PIN in memory for five minutes per normalized thumbprint and optional device
 * ID. Store stamps an expiry time. Retrieve returns the PIN only while that stamp lies in the
 * future, and deletes the entry on the first expired read. Both methods build their keys through
 * CacheKey.
 */
using System.Collections.Concurrent;
using Common;

namespace Bootstrap;

/// <summary>
/// 인증서 서명 세션 캐시입니다.
/// 인증서 지문(및 장치)별 PIN을 5분간 유지합니다.
/// </summary>
public static class ThumbprintCache {
    private static readonly ConcurrentDictionary<string, (string Pin, DateTime Expiry)> _pinCache = new();
    private static readonly TimeSpan _sessionTtl = TimeSpan.FromMinutes(5);

    /// <summary>인증서 PIN을 세션 캐시에 저장합니다.</summary>
    public static void Store(string thumbprint, string pin, string? deviceId = null) {
        if (string.IsNullOrWhiteSpace(thumbprint) || string.IsNullOrEmpty(pin)) {
            return;
        }

        var key = CacheKey(thumbprint, deviceId);
        // Storing again under the same key overwrites the PIN and restarts the five-minute window.
        _pinCache[key] = (pin, DateTime.UtcNow + _sessionTtl);
    }

    /// <summary>세션 캐시에서 PIN을 조회합니다. 만료 시 null을 반환합니다.</summary>
    public static string? Retrieve(string thumbprint, string? deviceId = null) {
        if (string.IsNullOrWhiteSpace(thumbprint)) {
            return null;
        }

        var key = CacheKey(thumbprint, deviceId);
        if (_pinCache.TryGetValue(key, out var cached)) {
            if (DateTime.UtcNow < cached.Expiry) {
                return cached.Pin;
            }

            // Expired entries are only removed here, so entries that are never read again stay in
            // the dictionary.
            _pinCache.TryRemove(key, out _);
        }

        return null;
    }

    private static string CacheKey(string thumbprint, string? deviceId) {
        // The thumbprint is uppercased, so case does not matter. A null deviceId yields a key
        // separate from any device-specific one.
        var normalized = thumbprint.Replace(StringResources.GetString110(), StringResources.GetString54()).ToUpperInvariant();
        return deviceId == null ? normalized : $"{normalized}{StringResources.GetString56()}{deviceId}";
    }
}
