// Stand-in for iText (signatures, certificate wrappers): PDF signing and reading for 002's PadesSignatureService;
// PDF objects through PDFsharp 6.2.4, CMS and RFC 3161 through BouncyCastle.
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using iText.Bouncycastle.X509;
using iText.Commons.Bouncycastle.Cert;
using iText.Kernel.Pdf;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using PkcsObjectIdentifiers = Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers;
using AlgorithmIdentifier = Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier;
using X509Name = Org.BouncyCastle.Asn1.X509.X509Name;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using BcCert = Org.BouncyCastle.X509.X509Certificate;
using CmsAttr = Org.BouncyCastle.Asn1.Cms.Attribute;
using Sharp = PdfSharp.Pdf;

namespace iText.Commons.Bouncycastle.Cert
{
    public interface IX509Certificate { X509Name GetSubjectDN(); byte[] GetEncoded(); }
}

namespace iText.Bouncycastle.X509
{
    public sealed class X509CertificateBC(BcCert certificate) : IX509Certificate
    {
        internal BcCert Certificate => certificate;
        public X509Name GetSubjectDN() => certificate.SubjectDN;
        public byte[] GetEncoded() => certificate.GetEncoded();
    }
}

namespace iText.Signatures
{
    public interface ISignatureMechanismParams;

    public interface IExternalSignature
    {
        string GetDigestAlgorithmName();
        string GetSignatureAlgorithmName();
        ISignatureMechanismParams? GetSignatureMechanismParameters();
        byte[] Sign(byte[] message);
    }

    public sealed class BouncyCastleDigest
    {
        internal byte[] Digest(string algorithm, byte[] data) => DigestUtilities.CalculateDigest(algorithm, data);
    }

    public interface ITSAClient
    {
        /// <summary>RFC 3161 token (DER ContentInfo) over the given SHA-256 imprint.</summary>
        byte[] GetTimeStampToken(byte[] imprint);
    }

    public sealed class TSAClientBouncyCastle(string url) : ITSAClient
    {
        public byte[] GetTimeStampToken(byte[] imprint)
        {
            var gen = new TimeStampRequestGenerator();
            gen.SetCertReq(true);
            var req = gen.Generate(TspAlgorithms.Sha256, imprint, new BigInteger(63, new SecureRandom()));
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            using var body = new ByteArrayContent(req.GetEncoded());
            body.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");
            using var resp = http.PostAsync(url, body).GetAwaiter().GetResult();
            resp.EnsureSuccessStatusCode();
            var tsr = new TimeStampResponse(resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
            if (tsr.Status > 1) throw new TspException($"TSA refused the request (status {tsr.Status}): {tsr.GetStatusString()}");
            tsr.Validate(req);   // nonce, imprint and token signature certificate match
            return tsr.TimeStampToken!.GetEncoded();
        }
    }

    public sealed class SignerProperties
    {
        internal string FieldName = "Signature1";
        public SignerProperties SetFieldName(string fieldName) { FieldName = fieldName; return this; }
    }

    public sealed class PdfSigner
    {
        public enum CryptoStandard { CMS }

        private readonly byte[] _src;
        private readonly Stream _out;
        private SignerProperties _properties = new();

        // The signature is always added as an incremental update (the append mode the caller asks for):
        // the original bytes stay as they are, earlier signatures and the stamp remain valid.
        public PdfSigner(PdfReader reader, Stream outputStream, StampingProperties properties)
        {
            _src = reader.Bytes; _out = outputStream;
        }

        public void SetSignerProperties(SignerProperties properties) => _properties = properties;

        /// <summary>
        /// crlList and ocspClient are ignored and sigtype is not read, so no revocation data goes
        /// into the CMS. iText embeds the given CRLs and OCSP response in the signature.
        /// </summary>
        public void SignDetached(BouncyCastleDigest digest, IExternalSignature signature, IX509Certificate[] chain,
            ICollection<object>? crlList, object? ocspClient, ITSAClient? tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            // Import keeps the file's object numbers (Modify renumbers), which the update must refer to.
            var doc = Sharp.IO.PdfReader.Open(new MemoryStream(_src), Sharp.IO.PdfDocumentOpenMode.Import);
            var text = Encoding.Latin1.GetString(_src);
            var prevXref = long.Parse(Regex.Match(text, @"startxref\s+(\d+)", RegexOptions.RightToLeft).Groups[1].Value);
            var trailer = text[(int)prevXref..];
            var t = trailer.IndexOf("trailer", StringComparison.Ordinal);
            if (t >= 0) trailer = trailer[t..];
            string Find(string pattern) => Regex.Match(trailer, pattern) is { Success: true } m ? m.Value : "";

            // New objects: the signature value (written by hand below, for the placeholders) and its field/widget.
            var catalog = doc.Internals.Catalog;
            var page = doc.Pages[0];
            var sigValue = new Sharp.PdfDictionary(doc);
            doc.Internals.AddObject(sigValue);
            var field = new Sharp.PdfDictionary(doc);
            doc.Internals.AddObject(field);
            field.Elements["/Type"] = new Sharp.PdfName("/Annot");
            field.Elements["/Subtype"] = new Sharp.PdfName("/Widget");
            field.Elements["/FT"] = new Sharp.PdfName("/Sig");
            field.Elements["/T"] = new Sharp.PdfString(_properties.FieldName);
            field.Elements["/V"] = sigValue.Reference;
            field.Elements["/F"] = new Sharp.PdfInteger(132);
            field.Elements["/Rect"] = new Sharp.PdfArray(doc, new Sharp.PdfInteger(0), new Sharp.PdfInteger(0), new Sharp.PdfInteger(0), new Sharp.PdfInteger(0));
            field.Elements["/P"] = page.Reference;

            // Changed objects, written again in the update.
            var changed = new List<Sharp.PdfObject> { catalog, page, field };
            var form = catalog.Elements.GetDictionary("/AcroForm");
            if (form is null)
            {
                form = new Sharp.PdfDictionary(doc);
                doc.Internals.AddObject(form);
                catalog.Elements["/AcroForm"] = form.Reference;
            }
            form.Elements["/SigFlags"] = new Sharp.PdfInteger(3);
            AddTo(form, "/Fields");
            AddTo(page, "/Annots");
            void AddTo(Sharp.PdfDictionary owner, string key)
            {
                if (owner.IsIndirect) changed.Add(owner);
                var arr = owner.Elements.GetArray(key);
                if (arr is null) owner.Elements[key] = arr = new Sharp.PdfArray(doc);
                if (arr.IsIndirect) changed.Add(arr);
                arr.Elements.Add(field.Reference!);
            }

            var ms = new MemoryStream();
            ms.Write(_src);
            if (_src[^1] != '\n') ms.WriteByte((byte)'\n');
            var xref = new SortedDictionary<int, (long Offset, int Gen)>();
            foreach (var o in changed.Distinct())
            {
                xref[Sharp.Advanced.PdfInternals.GetObjectNumber(o)] = (ms.Position, Sharp.Advanced.PdfInternals.GenerationNumber(o));
                doc.Internals.WriteObject(ms, o);
            }
            int sigNum = Sharp.Advanced.PdfInternals.GetObjectNumber(sigValue);
            int reserve = estimatedSize > 0 ? estimatedSize : tsaClient is null ? 8192 : 16384;
            xref[sigNum] = (ms.Position, 0);
            Write(ms, $"{sigNum} 0 obj\n<</Type/Sig/Filter/Adobe.PPKLite/SubFilter/adbe.pkcs7.detached/M(D:{DateTime.UtcNow:yyyyMMddHHmmss}Z)/ByteRange[");
            long byteRangePos = ms.Position;
            Write(ms, new string(' ', 40) + "]/Contents");
            long contentsStart = ms.Position;
            Write(ms, "<" + new string('0', 2 * reserve) + ">");
            long contentsEnd = ms.Position;
            Write(ms, ">>\nendobj\n");

            long xrefPos = ms.Position;
            var sb = new StringBuilder("xref\n");
            foreach (var (num, (off, gen)) in xref) sb.Append($"{num} 1\n{off:D10} {gen:D5} n\r\n");
            int size = Math.Max(doc.Internals.GetAllObjects().Max(o => Sharp.Advanced.PdfInternals.GetObjectNumber(o)) + 1,
                int.TryParse(Regex.Match(trailer, @"/Size\s+(\d+)").Groups[1].Value, out var s) ? s : 0);
            sb.Append($"trailer\n<</Size {size}/Root {catalog.Reference!.ObjectNumber} {catalog.Reference.GenerationNumber} R")
              .Append(Find(@"/Info\s+\d+\s+\d+\s+R")).Append(Find(@"/ID\s*\[\s*<[0-9A-Fa-f]*>\s*<[0-9A-Fa-f]*>\s*\]"))
              .Append($"/Prev {prevXref}>>\nstartxref\n{xrefPos}\n%%EOF\n");
            Write(ms, sb.ToString());

            var pdf = ms.ToArray();
            long[] range = [0, contentsStart, contentsEnd, pdf.Length - contentsEnd];
            Encoding.ASCII.GetBytes(string.Join(' ', range).PadRight(40)).CopyTo(pdf, byteRangePos);
            var cms = BuildCms(digest, signature, chain, tsaClient, SignatureUtil.Ranges(pdf, range));
            var hex = Convert.ToHexString(cms);
            if (hex.Length > 2 * reserve) throw new InvalidOperationException($"Signature needs {cms.Length} bytes, {reserve} reserved");
            Encoding.ASCII.GetBytes(hex).CopyTo(pdf, contentsStart + 1);
            _out.Write(pdf);
        }

        private static void Write(Stream s, string text) => s.Write(Encoding.Latin1.GetBytes(text));

        // Detached CMS SignedData: signed attributes (content type, signing time, SHA-256 of the byte ranges) signed by
        // the external signature, the chain included, and the RFC 3161 token over the signature value when a TSA is given.
        private static byte[] BuildCms(BouncyCastleDigest digest, IExternalSignature signature, IX509Certificate[] chain,
            ITSAClient? tsa, byte[] data)
        {
            var certs = chain.Select(c => ((X509CertificateBC)c).Certificate).ToArray();
            var digestAlg = new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(signature.GetDigestAlgorithmName()), DerNull.Instance);
            var signed = new DerSet(
                new CmsAttr(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)),
                new CmsAttr(CmsAttributes.SigningTime, new DerSet(new Time(DateTime.UtcNow))),
                new CmsAttr(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(digest.Digest(signature.GetDigestAlgorithmName(), data)))));
            // Taken as iText takes it: an ECDSA value comes DER-encoded (SEQUENCE { r, s }), as CMS wants.
            var value = signature.Sign(signed.GetEncoded(Asn1Encodable.Der));
            // GetSignatureMechanismParameters is never read. An ECDSA signer is always labelled
            // ecdsa-with-SHA256 and any other signer rsaEncryption, whatever digest is named.
            // iText derives the algorithm identifier from both the signature and digest
            // algorithms, including RSASSA-PSS parameters.
            bool ec = signature.GetSignatureAlgorithmName().Contains("ECDSA", StringComparison.OrdinalIgnoreCase);
            Asn1Set? unsigned = null;
            if (tsa is not null)
            {
                var token = tsa.GetTimeStampToken(DigestUtilities.CalculateDigest("SHA-256", value));
                unsigned = new DerSet(new CmsAttr(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(Asn1Object.FromByteArray(token))));
            }
            var signer = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(certs[0].IssuerDN, certs[0].SerialNumber)), digestAlg, signed,
                ec ? new AlgorithmIdentifier(X9ObjectIdentifiers.ECDsaWithSha256) : new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                new DerOctetString(value), unsigned);
            var sd = new SignedData(new DerSet(digestAlg), new ContentInfo(CmsObjectIdentifiers.Data, null),
                new DerSet(certs.Select(c => (Asn1Encodable)c.CertificateStructure).ToArray()), null, new DerSet(signer));
            return new ContentInfo(CmsObjectIdentifiers.SignedData, sd).GetEncoded(Asn1Encodable.Der);
        }
    }

    public sealed class SignatureUtil
    {
        private readonly byte[] _file;
        private readonly Dictionary<string, Sharp.PdfDictionary> _values = [];

        // Signature fields of the AcroForm (with their kids) that hold a signature value.
        public SignatureUtil(Kernel.Pdf.PdfDocument document)
        {
            _file = document.Reader.Bytes;
            Walk(document.Doc.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetArray("/Fields"));
        }

        private void Walk(Sharp.PdfArray? fields)
        {
            for (int i = 0; fields is not null && i < fields.Elements.Count; i++)
            {
                var f = fields.Elements.GetDictionary(i);
                if (f is null) continue;
                if (f.Elements.GetName("/FT") == "/Sig" && f.Elements.GetDictionary("/V") is { } v)
                    _values[f.Elements.GetString("/T")] = v;
                Walk(f.Elements.GetArray("/Kids"));
            }
        }

        private long[] ByteRange(string name)
        {
            var a = _values[name].Elements.GetArray("/ByteRange") ?? throw new InvalidOperationException("No /ByteRange");
            return Enumerable.Range(0, 4).Select(i => (long)a.Elements.GetInteger(i)).ToArray();
        }

        /// <summary>Signed field names, the one covering the least of the file first.</summary>
        public List<string> GetSignatureNames()
            => _values.Keys.OrderBy(n => { var r = ByteRange(n); return r[2] + r[3]; }).ToList();

        public Kernel.Pdf.PdfDictionary? GetSignatureDictionary(string name)
            => _values.TryGetValue(name, out var v) ? new(v) : null;

        public PdfPKCS7 ReadSignatureData(string name)
        {
            // A name that has no signature value makes this throw, whereas iText's
            // ReadSignatureData returns null in that case.
            var contents = GetSignatureDictionary(name)!.GetAsString(PdfName.Contents)!.GetValueBytes();
            return new PdfPKCS7(contents, Ranges(_file, ByteRange(name)));
        }

        internal static byte[] Ranges(byte[] file, long[] r)
        {
            if (r.Length != 4 || r.Any(x => x < 0) || r[0] + r[1] > r[2] || r[2] + r[3] > file.Length)
                throw new InvalidOperationException("/ByteRange lies outside the file");
            return [.. file.AsSpan((int)r[0], (int)r[1]), .. file.AsSpan((int)r[2], (int)r[3])];
        }
    }

    public sealed class PdfPKCS7
    {
        private readonly SignerInformation _signer;
        private readonly BcCert? _cert;
        private readonly BcCert[] _certs;

        internal PdfPKCS7(byte[] contents, byte[] signedBytes)
        {
            var info = ContentInfo.GetInstance(new Asn1InputStream(contents).ReadObject());   // zero padding ignored
            var cms = new CmsSignedData(new CmsProcessableByteArray(signedBytes), info);
            _signer = cms.GetSignerInfos().GetSigners().First();
            _cert = cms.GetCertificates().EnumerateMatches(_signer.SignerID).FirstOrDefault();
            _certs = cms.GetCertificates().EnumerateMatches(null).ToArray();
        }

        /// <summary>Digest of the byte ranges against the signed attributes, and the signature against the certificate's key.</summary>
        public bool VerifySignatureIntegrityAndAuthenticity()
        {
            try { return _cert is not null && _signer.Verify(_cert); }
            catch (CmsException) { return false; }
        }

        public IX509Certificate? GetSigningCertificate() => _cert is null ? null : new X509CertificateBC(_cert);

        /// <summary>All certificates the CMS carries.</summary>
        public IX509Certificate[] GetCertificates() => [.. _certs.Select(c => new X509CertificateBC(c))];

        public DateTime GetSignDate()
            => _signer.SignedAttributes?[CmsAttributes.SigningTime] is { } a ? Time.GetInstance(a.AttrValues[0]).ToDateTime() : DateTime.MinValue;
    }
}
