/*
 * Copies every field of a signing VerifyResult, including the timestamp authority's time, serial,
 * issuer and policy OID, one-to-one into the NativeHost protocol's VerifyResultDto.
 */
using Solvodor.Crypto.NativeHost.Protocol;
using Solvodor.Crypto.Signing;

namespace Bootstrap;

internal static class VerifyResultMapper {
    /// <summary>VerifyResult → VerifyResultDto 변환 (NativeHost Protocol DTO)</summary>
    public static VerifyResultDto ToDto(this VerifyResult r) => new() {
        Valid = r.Valid,
        SignerSubject = r.SignerSubject,
        SigningTime = r.SigningTime,
        Message = r.Message,
        HasTimestamp = r.HasTimestamp,
        TspTime = r.TspTime,
        TspSerial = r.TspSerial,
        TspIssuer = r.TspIssuer,
        TspPolicyOid = r.TspPolicyOid,
    };
}
