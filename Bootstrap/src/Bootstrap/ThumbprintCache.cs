using System.Collections.Concurrent;
using Common;

namespace Bootstrap;

/// <summary>
/// 인증서 서명 세션 캐시입니다.
/// 인증서 지문(및 장치)별 서명 결과를 5분간 유지합니다.
/// </summary>
public static class ThumbprintCache {
    private static readonly ConcurrentDictionary<string, (string B64, DateTime Expiry)> _signCache = new();
    private static readonly TimeSpan _sessionTtl = TimeSpan.FromMinutes(5);

    /// <summary>인증서 서명 결과를 세션 캐시에 저장합니다.</summary>
    public static void Store(string thumbprint, string b64, string? deviceId = null) {
        if (string.IsNullOrWhiteSpace(thumbprint) || string.IsNullOrEmpty(b64)) {
            return;
        }

        var key = CacheKey(thumbprint, deviceId);
        // Writing by indexer overwrites any earlier entry for the key and restarts its five-minute
        // lifetime, so a repeated Store extends the session.
        _signCache[key] = (b64, DateTime.UtcNow + _sessionTtl);
    }

    /// <summary>세션 캐시에서 서명 결과를 조회합니다. 만료 시 null을 반환합니다.</summary>
    public static string? Retrieve(string thumbprint, string? deviceId = null) {
        if (string.IsNullOrWhiteSpace(thumbprint)) {
            return null;
        }

        var key = CacheKey(thumbprint, deviceId);
        if (_signCache.TryGetValue(key, out var cached)) {
            if (DateTime.UtcNow < cached.Expiry) {
                return cached.B64;
            }

            // An expired entry is removed only when it is read here; keys that are never looked up
            // again stay in memory.
            _signCache.TryRemove(key, out _);
        }

        return null;
    }

    private static string CacheKey(string thumbprint, string? deviceId) {
        // Normalizing case means the same thumbprint written in upper or lower case maps to one
        // entry.
        var base_ = thumbprint.Replace(StringResources.GetString110(), StringResources.GetString54()).ToUpperInvariant();
        // A null deviceId gives the bare thumbprint key, which differs from any device-specific
        // key.
        return deviceId == null ? base_ : $"{base_}{StringResources.GetString56()}{deviceId}";
    }
}
