/*
 * Signs arbitrary bytes as XML digital signatures, enveloped or detached, optionally with XAdES
 * qualifying properties and a signature timestamp, and verifies such signatures. SignAsync wraps
 * the input into an XML document, SignXml builds the references and the signature, and
 * SerializeDoc turns the result into UTF-8 bytes. For XAdES-T, AddXadesTimestampAsync reparses
 * those bytes to append an unsigned timestamp. Verify reverses the path: it loads the signature,
 * rebuilds the same wrapped data document for detached input, checks the signature with the
 * embedded certificate and reads the signing time and timestamp.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
namespace Solvodor.Crypto.Signing;

public sealed class XadesSignatureService
{
    /// <summary>
    /// Runs before the first use of the type and maps each algorithm URI to its class in
    /// CryptoConfig, so URI lookups through CryptoConfig yield these implementations. The SHA-256
    /// and SHA-512 entries use the xmlenc URIs and SHA-384 uses the xmldsig-more one, so a digest
    /// named under any other URI is not covered here.
    /// </summary>
    static XadesSignatureService()
    {
        CryptoConfig.AddAlgorithm(typeof(XmlDsigSha256), "http://www.w3.org/2001/04/xmlenc#sha256");
        CryptoConfig.AddAlgorithm(typeof(XmlDsigSha384), "http://www.w3.org/2001/04/xmldsig-more#sha384");
        CryptoConfig.AddAlgorithm(typeof(XmlDsigSha512), "http://www.w3.org/2001/04/xmlenc#sha512");
        CryptoConfig.AddAlgorithm(typeof(XmlDsigRsaSha256), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
        CryptoConfig.AddAlgorithm(typeof(XmlDsigRsaSha384), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384");
        CryptoConfig.AddAlgorithm(typeof(XmlDsigRsaSha512), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512");
    }
    /// <summary>
    /// The XPath queries below bind this namespace to the prefix xades themselves, so a loaded
    /// document may use any prefix for it.
    /// </summary>
    private const string XadesNs = "http://uri.etsi.org/01903/v1.3.2#";
    private const string XmlDsNs = "http://www.w3.org/2000/09/xmldsig#";

    /// <summary>
    /// The format is matched case-insensitively. Any value starting with XAdES gets qualifying
    /// properties, but only XAdES-T with a non-blank tspUrl gets a timestamp; XAdES-T without a URL
    /// yields a signed document with no timestamp. Signing runs synchronously, and only the
    /// timestamp request is awaited.
    /// </summary>
    public async Task<byte[]> SignAsync(string format, byte[] data,
                                        SigningKey key, bool detached,
                                        string? tspUrl,
                                        CancellationToken ct = default)
    {
        // Input that parses as XML is signed as is, while other bytes are base64-wrapped; a
        // detached Verify must get the same bytes so it rebuilds the same document.
        XmlDocument dataDoc = WrapInXmlDocument(data);
        XmlDocument signed  = SignXml(dataDoc, key.Certificate,
                                       key.PrivateKey, format, detached);
        byte[] result = SerializeDoc(signed);

        // XAdES-T: незапечатанный SignatureTimeStamp после того, как подпись готова
        if (format.Equals("XAdES-T", StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(tspUrl))
        {
            // The timestamp step works on the serialized bytes, so the stamp covers the
            // SignatureValue as it appears in the returned output.
            result = await AddXadesTimestampAsync(result, tspUrl, ct);
        }
        return result;
    }

    /// <summary>
    /// Returns a result instead of throwing: any exception, from malformed XML to a missing
    /// Signature, becomes an invalid result carrying the exception message. Valid reflects only
    /// CheckSignature, and a missing or unmatched timestamp just leaves HasTimestamp false.
    /// </summary>
    public VerifyResult Verify(byte[] signatureBytes, byte[]? detachedData)
    {
        try
        {
            // Whitespace must stay as it was signed; otherwise the digests over the data and
            // SignedProperties change and the check fails.
            XmlDocument doc = new() { PreserveWhitespace = true };
            using (MemoryStream ms = new(signatureBytes)) doc.Load(ms);

            // Only the first ds:Signature in document order is checked.
            XmlElement sigElem = doc.GetElementsByTagName("Signature", XmlDsNs)
                                    .OfType<XmlElement>().FirstOrDefault()
                ?? throw new Exception("В документе нет элемента Signature");

            // For a detached signature, the empty-URI reference must resolve to the data, so
            // SignedXml gets the rewrapped data rather than the signature file. For an enveloped
            // signature it gets the loaded document itself.
            XadesSignedXml signedXml = new(detachedData is not null
                ? WrapInXmlDocument(detachedData) : doc);
            signedXml.LoadXml(sigElem);

            X509Certificate2? cert = null;
            // Only the first X509Data clause and its first certificate are used.
            foreach (KeyInfoClause clause in signedXml.KeyInfo!)
            {
                if (clause is KeyInfoX509Data x509)
                {
                    cert = x509.Certificates?.OfType<X509Certificate2>().FirstOrDefault();
                    break;
                }
            }
            if (cert is null) return VerifyResult.Invalid("В KeyInfo нет сертификата");

            // With verifySignatureOnly false, the certificate itself is also validated, so a
            // correct signature from a certificate that fails validation still reports invalid.
            bool ok = signedXml.CheckSignature(cert, false);
            // Read from the signature document, not the detached data, because the qualifying
            // properties are inside the signature.
            TspInfo? tsp = ExtractXadesTimestamp(doc);
            return new VerifyResult
            {
                Valid         = ok,
                SignerSubject = cert.Subject,
                SigningTime   = ExtractXadesSigningTime(doc),
                Message       = ok ? "Подпись действительна" : "Подпись недействительна",
                HasTimestamp  = tsp is not null,
                TspTime       = tsp?.Time,
                TspSerial     = tsp?.Serial,
                TspIssuer     = tsp?.Issuer,
                TspPolicyOid  = tsp?.PolicyOid,
            };
        }
        catch (Exception ex)
        {
            return VerifyResult.Invalid(ex.Message);
        }
    }

    /// <summary>
    /// Builds one reference over the whole data document and, for XAdES formats, a second one over
    /// SignedProperties, then signs with RSA-SHA256 whatever the format. A detached result is a new
    /// document holding only the Signature. An enveloped result is the input document itself with
    /// the Signature appended to its root.
    /// </summary>
    private XmlDocument SignXml(XmlDocument dataDoc,
                                X509Certificate2 cert,
                                AsymmetricAlgorithm key,
                                string format,
                                bool detached)
    {
        // Two separate GUIDs each contribute 8 hex characters, for example Signature-1a2b3c4d;
        // propId is what the second reference points at.
        string sigId  = "Signature-" + Guid.NewGuid().ToString("N")[..8];
        string propId = "SignedProperties-" + Guid.NewGuid().ToString("N")[..8];

        XadesSignedXml signedXml = new(dataDoc);
        signedXml.Signature.Id = sigId;
        signedXml.SigningKey  = key;

        // An empty URI means the whole document. When the signature is enveloped, the
        // enveloped-signature transform removes the Signature from the digest input, which is
        // needed because the Signature is later appended to this same document.
        Reference dataRef = new() { Uri = "" };
        if (!detached)
            dataRef.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        dataRef.AddTransform(new XmlDsigExcC14NTransform());
        dataRef.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
        signedXml.AddReference(dataRef);

        if (format.StartsWith("XAdES", StringComparison.OrdinalIgnoreCase))
        {
            // The properties element is created by dataDoc but never attached to it and lives only
            // in the ds:Object, which is why XadesSignedXml must search the signature's objects to
            // resolve #propId.
            XmlElement qualProps = BuildQualifyingProperties(dataDoc, cert, sigId, propId);
            Reference propRef = new()
            {
                Uri  = "#" + propId,
                Type = "http://uri.etsi.org/01903#SignedProperties",
            };
            propRef.AddTransform(new XmlDsigExcC14NTransform());
            propRef.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
            signedXml.AddReference(propRef);

            XmlElement objElem = dataDoc.CreateElement("Object", XmlDsNs);
            objElem.AppendChild(qualProps);
            DataObject dataObj = new(); dataObj.LoadXml(objElem);
            signedXml.AddObject(dataObj);
        }

        KeyInfo keyInfo = new();
        keyInfo.AddClause(new KeyInfoX509Data(cert));
        signedXml.KeyInfo = keyInfo;

        signedXml.SignedInfo.SignatureMethod =
            "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        // Both references and SignedInfo are digested here, so later changes to the data or
        // SignedProperties break verification. The UnsignedProperties added afterwards fall
        // outside both references.
        signedXml.ComputeSignature();

        XmlElement sigRoot = signedXml.GetXml();
        if (detached)
        {
            XmlDocument sigOnly = new();
            sigOnly.AppendChild(sigOnly.ImportNode(sigRoot, true));
            return sigOnly;
        }
        // Input that failed to parse was already wrapped under a Document root, so on that path
        // the root exists.
        dataDoc.DocumentElement!.AppendChild(dataDoc.ImportNode(sigRoot, true));
        return dataDoc;
    }

    /// <summary>
    /// Returns the bytes unchanged when there is no SignatureValue or no QualifyingProperties.
    /// Otherwise it appends a new SignatureTimeStamp on every call, reusing existing
    /// UnsignedProperties and UnsignedSignatureProperties containers or creating them as the last
    /// children of their parents.
    /// </summary>
    private async Task<byte[]> AddXadesTimestampAsync(
                         byte[] signedBytes, string tspUrl, CancellationToken ct)
    {
        XmlDocument doc = new() { PreserveWhitespace = true };
        using (MemoryStream ms = new(signedBytes)) doc.Load(ms);

        XmlElement? sigValueElem = doc
            .GetElementsByTagName("SignatureValue", XmlDsNs)
            .OfType<XmlElement>().FirstOrDefault();
        if (sigValueElem is null) return signedBytes;

        // SignatureTimeStamp покрывает канонизированный элемент ds:SignatureValue (XAdES)
        byte[] tsToken = await TimestampHelper.RequestAsync(
            tspUrl, SHA256.HashData(CanonicalSignatureValue(sigValueElem)), ct);

        XmlNamespaceManager ns = new(doc.NameTable);
        ns.AddNamespace("xades", XadesNs);

        XmlElement? qualProps = doc.SelectSingleNode(
            "//xades:QualifyingProperties", ns) as XmlElement;
        if (qualProps is null) return signedBytes;

        XmlElement unsigned = qualProps.SelectSingleNode(
            "xades:UnsignedProperties", ns) as XmlElement
            ?? AppendXades(doc, qualProps, "UnsignedProperties");
        XmlElement unsignedSig = unsigned.SelectSingleNode(
            "xades:UnsignedSignatureProperties", ns) as XmlElement
            ?? AppendXades(doc, unsigned, "UnsignedSignatureProperties");
        XmlElement tsElem = AppendXades(doc, unsignedSig, "SignatureTimeStamp");
        AppendXades(doc, tsElem, "EncapsulatedTimeStamp").InnerText =
            Convert.ToBase64String(tsToken);

        return SerializeDoc(doc);
    }

    // ds:SignatureValue в C14N 1.0 без комментариев — канонизация SignatureTimeStamp по умолчанию
    // (элемент ds:CanonicalizationMethod в нём не пишется).
    private static byte[] CanonicalSignatureValue(XmlElement sigValueElem)
    {
        // The node set is the element plus all descendants and their attributes. Inclusive C14N
        // also emits namespace declarations in scope from ancestors, so signing and
        // ExtractXadesTimestamp get the same bytes while the surrounding namespaces stay
        // unchanged.
        XmlDsigC14NTransform c14n = new();
        c14n.LoadInput(sigValueElem.SelectNodes("descendant-or-self::node()|descendant-or-self::*/@*")!);
        using MemoryStream ms = new();
        ((Stream)c14n.GetOutput(typeof(Stream))).CopyTo(ms);
        return ms.ToArray();
    }

    private static XmlElement AppendXades(XmlDocument doc, XmlElement parent, string name)
    {
        // Uses the xades prefix and appends as the last child, so successive calls build the
        // nested unsigned elements in order.
        XmlElement el = doc.CreateElement("xades", name, XadesNs);
        parent.AppendChild(el);
        return el;
    }

    // -----------------------------------------------------------------------
    // XadesSignedXml — override GetIdElement для поиска QualifyingProperties
    // -----------------------------------------------------------------------

    private sealed class XadesSignedXml : SignedXml
    {
        public XadesSignedXml(XmlDocument doc) : base(doc) { }

        /// <summary>
        /// The base lookup in the document runs first, so an element there wins over one with the
        /// same Id inside an Object. ObjectList is searched only after that, which is how #propId
        /// resolves during signing, and in detached verification where the document is only the
        /// data.
        /// </summary>
        public override XmlElement? GetIdElement(XmlDocument? document, string id)
        {
            XmlElement? el = base.GetIdElement(document, id);
            if (el is not null) return el;
            foreach (DataObject obj in Signature.ObjectList)
            foreach (XmlNode node in obj.Data!)
            {
                if (node is not XmlElement xel) continue;
                XmlElement? found = FindById(xel, id);
                if (found is not null) return found;
            }
            return null;
        }

        /// <summary>
        /// Depth-first preorder search that accepts either Id or id and returns the first match;
        /// the root is checked before its children.
        /// </summary>
        private static XmlElement? FindById(XmlElement root, string id)
        {
            if (root.GetAttribute("Id") == id || root.GetAttribute("id") == id)
                return root;
            foreach (XmlNode child in root.ChildNodes)
            {
                if (child is not XmlElement el) continue;
                XmlElement? found = FindById(el, id);
                if (found is not null) return found;
            }
            return null;
        }
    }

    // -----------------------------------------------------------------------
    // QualifyingProperties построитель
    // -----------------------------------------------------------------------

    private XmlElement BuildQualifyingProperties(XmlDocument doc,
                                                  X509Certificate2 cert,
                                                  string sigId, string spId)
    {
        // Target ties the properties to the Signature by its Id. The SignedProperties Id must
        // equal the second reference's URI without the hash sign.
        XmlElement qp = doc.CreateElement("xades", "QualifyingProperties", XadesNs);
        qp.SetAttribute("Target", "#" + sigId);

        XmlElement signedProps = doc.CreateElement("xades", "SignedProperties", XadesNs);
        signedProps.SetAttribute("Id", spId);
        XmlElement signedSigProps = doc.CreateElement("xades", "SignedSignatureProperties", XadesNs);

        XmlElement signingTime = doc.CreateElement("xades", "SigningTime", XadesNs);
        // UTC with second precision and a literal Z suffix.
        signingTime.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        signedSigProps.AppendChild(signingTime);

        // SigningCertificate
        XmlElement signingCert = doc.CreateElement("xades", "SigningCertificate", XadesNs);
        XmlElement certElem    = doc.CreateElement("xades", "Cert",          XadesNs);
        XmlElement certDigest  = doc.CreateElement("xades", "CertDigest",    XadesNs);
        XmlElement digMethod   = doc.CreateElement("ds",    "DigestMethod",  XmlDsNs);
        digMethod.SetAttribute("Algorithm", "http://www.w3.org/2001/04/xmlenc#sha256");
        XmlElement digValue    = doc.CreateElement("ds",    "DigestValue",   XmlDsNs);
        // SHA-256 over the DER certificate bytes, base64-encoded, binding the signed properties to
        // this exact certificate.
        digValue.InnerText     = Convert.ToBase64String(SHA256.HashData(cert.RawData));
        certDigest.AppendChild(digMethod);
        certDigest.AppendChild(digValue);

        XmlElement issuerSerial = doc.CreateElement("xades", "IssuerSerial", XadesNs);
        XmlElement issuerName   = doc.CreateElement("ds",    "X509IssuerName",   XmlDsNs);
        // Written as the string that cert.Issuer returns.
        issuerName.InnerText    = cert.Issuer;
        XmlElement serialNum    = doc.CreateElement("ds",    "X509SerialNumber", XmlDsNs);
        // SerialNumber is a big-endian hex string, and parsing it in base 16 gives the decimal
        // form; for example, 0A1F becomes 2591.
        serialNum.InnerText     = new BigInteger(cert.SerialNumber, 16).ToString(); // десятичное целое (XML DSig)
        issuerSerial.AppendChild(issuerName);
        issuerSerial.AppendChild(serialNum);

        certElem.AppendChild(certDigest);
        certElem.AppendChild(issuerSerial);
        signingCert.AppendChild(certElem);
        signedSigProps.AppendChild(signingCert);
        signedProps.AppendChild(signedSigProps);
        qp.AppendChild(signedProps);
        return qp;
    }

    private static XmlDocument WrapInXmlDocument(byte[] data)
    {
        XmlDocument doc = new() { PreserveWhitespace = true };
        // Any load exception, not only a parse error, leads to wrapping; for example, the bytes of
        // hello become <Document><Data>aGVsbG8=</Data></Document>.
        try   { doc.Load(new MemoryStream(data)); }
        catch { doc.LoadXml($"<Document><Data>{Convert.ToBase64String(data)}</Data></Document>"); }
        return doc;
    }

    /// <summary>
    /// Writes UTF-8 without a byte order mark and without indentation, so no whitespace is added
    /// into signed content.
    /// </summary>
    private static byte[] SerializeDoc(XmlDocument doc)
    {
        using MemoryStream ms = new();
        using XmlWriter xw = XmlWriter.Create(ms, new()
        {
            Encoding = new UTF8Encoding(false), Indent = false
        });
        doc.Save(xw);
        // Flush is needed before ToArray because the writer buffers output and is only disposed
        // after the return value is taken.
        xw.Flush();
        return ms.ToArray();
    }

    /// <summary>
    /// Returns the text of the first SigningTime anywhere in the document, unparsed, or null when
    /// it is absent or on any error.
    /// </summary>
    private static string? ExtractXadesSigningTime(XmlDocument doc)
    {
        try
        {
            XmlNamespaceManager ns = new(doc.NameTable);
            ns.AddNamespace("xades", XadesNs);
            return doc.SelectSingleNode("//xades:SigningTime", ns)?.InnerText;
        }
        catch { return null; }
    }

    // -----------------------------------------------------------------------
    // Чтение XAdES SignatureTimeStamp (XAdES-T) — токен встроен в XML
    // -----------------------------------------------------------------------

    private static TspInfo? ExtractXadesTimestamp(XmlDocument doc)
    {
        try
        {
            XmlNamespaceManager ns = new(doc.NameTable);
            ns.AddNamespace("xades", XadesNs);
            XmlElement? tsElem = doc.SelectSingleNode(
                "//xades:UnsignedSignatureProperties/xades:SignatureTimeStamp/xades:EncapsulatedTimeStamp",
                ns) as XmlElement;
            if (tsElem is null) return null;
            // Line breaks and spaces are stripped so a wrapped base64 value decodes; a decoding
            // error ends in null through the catch.
            byte[] tsToken = Convert.FromBase64String(
                tsElem.InnerText.Trim().Replace("\r", "").Replace("\n", "").Replace(" ", ""));
            // Метка засчитывается, только если её отпечаток — от SignatureValue этой подписи
            XmlElement sigValueElem = doc.GetElementsByTagName("SignatureValue", XmlDsNs)
                .OfType<XmlElement>().First();
            return TimestampHelper.ExtractFromTokenBytes(tsToken, CanonicalSignatureValue(sigValueElem));
        }
        catch { return null; }
    }
}

/// <summary>
/// SHA-256 через HashAlgorithm base class — работает для XML DSig Reference.Digest
/// (HashAlgorithm, не HashFunction, так требует CryptoHelpers.CreateDigest).
/// </summary>
public sealed class XmlDsigSha256 : HashAlgorithm
{
    /// <summary>
    /// Each instance owns its own SHA-256 object. HashCore streams blocks into it, and with a null
    /// output buffer nothing is copied out.
    /// </summary>
    private readonly SHA256 _h = SHA256.Create();
    public override void Initialize() => _h.Initialize();
    protected override void HashCore(byte[] array, int ibStart, int cbSize) => _h.TransformBlock(array, ibStart, cbSize, null!, 0);
    /// <summary>
    /// Finishes with an empty final block and returns the inner digest.
    /// </summary>
    protected override byte[] HashFinal() { _h.TransformFinalBlock([], 0, 0); return _h.Hash!; }
    /// <summary>
    /// Disposes the inner hash together with this wrapper.
    /// </summary>
    protected override void Dispose(bool disposing) { if (disposing) _h.Dispose(); base.Dispose(disposing); }
}
/// <summary>SHA-384 хеш — HashAlgorithm (для CryptoHelpers.CreateDigest / Reference.Digest).</summary>
public sealed class XmlDsigSha384 : HashAlgorithm
{
    /// <summary>
    /// Same pattern as XmlDsigSha256, backed by SHA-384.
    /// </summary>
    private readonly SHA384 _h = SHA384.Create();
    public override void Initialize() => _h.Initialize();
    protected override void HashCore(byte[] array, int ibStart, int cbSize) => _h.TransformBlock(array, ibStart, cbSize, null!, 0);
    protected override byte[] HashFinal() { _h.TransformFinalBlock([], 0, 0); return _h.Hash!; }
    protected override void Dispose(bool disposing) { if (disposing) _h.Dispose(); base.Dispose(disposing); }
}

/// <summary>SHA-512 хеш — HashAlgorithm (для CryptoHelpers.CreateDigest / Reference.Digest).</summary>
public sealed class XmlDsigSha512 : HashAlgorithm
{
    /// <summary>
    /// Same pattern as XmlDsigSha256, backed by SHA-512.
    /// </summary>
    private readonly SHA512 _h = SHA512.Create();
    public override void Initialize() => _h.Initialize();
    protected override void HashCore(byte[] array, int ibStart, int cbSize) => _h.TransformBlock(array, ibStart, cbSize, null!, 0);
    protected override byte[] HashFinal() { _h.TransformFinalBlock([], 0, 0); return _h.Hash!; }
    protected override void Dispose(bool disposing) { if (disposing) _h.Dispose(); base.Dispose(disposing); }
}

/// <summary>RSA-SHA256 SignatureDescription (для CryptoHelpers.CreateFromName / SignedInfo.SignatureMethod).</summary>
public sealed class XmlDsigRsaSha256 : SignatureDescription
{
    /// <summary>
    /// KeyAlgorithm names the RSA type. The formatter and deformatter produce and check PKCS#1 v1.5
    /// signatures over the SHA-256 digest from CreateDigest.
    /// </summary>
    public XmlDsigRsaSha256()
    {
        KeyAlgorithm = typeof(RSA).AssemblyQualifiedName;
        DigestAlgorithm = "SHA256";
    }
    public override HashAlgorithm CreateDigest() => SHA256.Create();
    public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
    {
        RSAPKCS1SignatureFormatter f = new(key);
        f.SetHashAlgorithm("SHA256");
        return f;
    }
    public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
    {
        RSAPKCS1SignatureDeformatter f = new(key);
        f.SetHashAlgorithm("SHA256");
        return f;
    }
}

/// <summary>RSA-SHA384 SignatureDescription (для CryptoHelpers.CreateFromName / SignedInfo.SignatureMethod).</summary>
public sealed class XmlDsigRsaSha384 : SignatureDescription
{
    /// <summary>
    /// Same construction as XmlDsigRsaSha256 with SHA-384 throughout.
    /// </summary>
    public XmlDsigRsaSha384()
    {
        KeyAlgorithm = typeof(RSA).AssemblyQualifiedName;
        DigestAlgorithm = "SHA384";
    }
    public override HashAlgorithm CreateDigest() => SHA384.Create();
    public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
    {
        RSAPKCS1SignatureFormatter f = new(key);
        f.SetHashAlgorithm("SHA384");
        return f;
    }
    public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
    {
        RSAPKCS1SignatureDeformatter f = new(key);
        f.SetHashAlgorithm("SHA384");
        return f;
    }
}

/// <summary>RSA-SHA512 SignatureDescription (для CryptoHelpers.CreateFromName / SignedInfo.SignatureMethod).</summary>
public sealed class XmlDsigRsaSha512 : SignatureDescription
{
    /// <summary>
    /// Same construction as XmlDsigRsaSha256 with SHA-512 throughout.
    /// </summary>
    public XmlDsigRsaSha512()
    {
        KeyAlgorithm = typeof(RSA).AssemblyQualifiedName;
        DigestAlgorithm = "SHA512";
    }
    public override HashAlgorithm CreateDigest() => SHA512.Create();
    public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
    {
        RSAPKCS1SignatureFormatter f = new(key);
        f.SetHashAlgorithm("SHA512");
        return f;
    }
    public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
    {
        RSAPKCS1SignatureDeformatter f = new(key);
        f.SetHashAlgorithm("SHA512");
        return f;
    }
}
