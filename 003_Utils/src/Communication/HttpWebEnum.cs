using Utils.Attributes;

namespace Utils.Communication
{
    /// <summary>
    /// MIME content types; each member's StringValue attribute holds the header text, so renaming a
    /// member does not change what is sent.
    /// </summary>
    public enum HttpWebContentType
    {
        //https://fr.wikipedia.org/wiki/Type_de_m%C3%A9dia
        Unknow,

        /// <summary>
        /// Atom
        /// </summary>
        [StringValue("application/atom+xml")]
        AtomFeeds,

        /// <summary>
        /// Dart files
        /// </summary>
        [StringValue("application/vnd.dart")]
        DartFiles,

        /// <summary>
        /// ECMA Script files
        /// </summary>
        [StringValue("application/ecmascript")]
        ECMAScript,

        /// <summary>
        /// Electronic Data Interchange
        /// </summary>
        [StringValue("application/EDI-X12")]
        EdiX12,

        /// <summary>
        /// Electronic Data Interchange
        /// </summary>
        [StringValue("application/EDIFACT")]
        EdiFact,

        /// <summary>
        /// Json text
        /// </summary>
        [StringValue("application/json")]
        Json,

        /// <summary>
        /// ECMA Script files
        /// </summary>
        [StringValue("application/javascript")]
        JavaScript,

        /// <summary>
        /// arbitrary binary data [RFC2046]
        /// </summary>
        [StringValue("application/octet-stream")]
        OctetStream,

        /// <summary>
        ///  Ogg, a multimedia bitstream container format [RFC3534]
        /// </summary>
        [StringValue("application/ogg")]
        Ogg,

        /// <summary>
        /// Media Presentation Description in DASH (Dynamic Adaptive Streaming over HTTP)
        /// </summary>
        [StringValue("application/dash+xml")]
        MpegDash,

        /// <summary>
        /// Adobe PDF files
        /// </summary>
        [StringValue("application/pdf")]
        Pdf,

        /// <summary>
        /// Adobe PostScript files
        /// </summary>
        [StringValue("application/postscript")]
        PostScript,

        /// <summary>
        /// Resource Description Framework files
        /// </summary>
        [StringValue("application/rdf+xml")]
        ResourceDescriptionFramework,

        /// <summary>
        /// RSS feeds
        /// </summary>
        [StringValue("application/rss+xml")]
        Rssfeeds,

        /// <summary>
        /// SOAP files
        /// </summary>
        [StringValue("application/soap+xml")]
        SOAP,

        /// <summary>
        /// WOFF File Format 1.0
        /// </summary>
        [StringValue("application/font-woff")]
        WebOpenFontFormat,

        /// <summary>
        /// XHTML files
        /// </summary>
        [StringValue("application/xhtml+xml")]
        XHTML,

        /// <summary>
        /// XML files
        /// </summary>
        [StringValue("application/xml")]
        Xml,

        /// <summary>
        /// DTD files
        /// </summary>
        [StringValue("application/xml-dtd")]
        DTD,

        /// <summary>
        /// XOP files
        /// </summary>
        [StringValue("application/xop+xml")]
        XOP,

        /// <summary>
        /// ZIP files
        /// </summary>
        [StringValue("application/zip")]
        Zip,

        /// <summary>
        /// GZip Compressed Archive
        /// </summary>
        [StringValue("application/gzip")]
        Gzip,

        /// <summary>
        /// Example media type
        /// </summary>
        [StringValue("application/example")]
        Example,

        /// <summary>
        /// Native Client Module (NaCl), applications
        /// can invoke native compiled code through
        /// a message-passing interface
        /// </summary>
        [StringValue("application/x-nacl")]
        NativeClientWebModule,

        /// <summary>
        /// Portable Native Client Module (NaCl),
        /// applications can also invoke native compiled
        /// code through a message-passing interface
        /// </summary>
        [StringValue("application/x-pnacl")]
        PortableNativeClientWebModule,

        /// <summary>
        /// SMIL files (.smi or .smil)
        /// </summary>
        [StringValue("application/smil+xml")]
        SMIL,

        /// <summary>
        /// Plain text
        /// </summary>
        [StringValue("text/plain")]
        TextPlain,

        /// <summary>
        /// Post data of this protocol: JSON text in base64
        /// </summary>
        [StringValue("application/vnd.utils.json+base64")]
        UtilsJSONString_NoEncryption,

        /// <summary>
        /// Post data of this protocol: JSON text encrypted with AES, in base64
        /// </summary>
        [StringValue("application/vnd.utils.json.aes+base64")]
        UtilsJSONString_EncryptedAES,
    }

    /// <summary>
    /// Handler signature for HTTP events; HttpWebEventArgs carries the event data.
    /// </summary>
    public delegate void HttpWebEventHandler(object sender, HttpWebEventArgs e);

    /// <summary>
    /// http://www.w3.org/Protocols/HTTP/Methods.html
    /// </summary>
    public enum HttpWebMethod
    {
        /// <summary>
        /// Value 0 with no StringValue; an uninitialised method falls here rather than on GET.
        /// </summary>
        Unknow,

        /// <summary>
        /// The GET method means retrieve whatever information
        /// (in the form of an entity) is identified by the Request-URI.
        /// </summary>
        [StringValue("GET")]
        GET,

        /// <summary>
        /// The HEAD method is identical to GET except that
        /// the server MUST NOT return a message-body in the response.
        /// The metainformation contained in the HTTP headers in response
        /// to a HEAD request SHOULD be identical to the information sent in
        /// response to a GET request.
        /// </summary>
        [StringValue("HEAD")]
        HEAD,

        /// <summary>
        /// The POST method is used to request that the destination server
        /// accept the entity enclosed in the request as a new subordinate
        /// of the resource identified by the Request-URI in the Request-Line.
        /// </summary>
        [StringValue("POST")]
        POST,

        /// <summary>
        /// The PUT method requests that the enclosed entity be stored under
        /// the supplied Request-URI. If the Request-URI refers to an already
        /// existing resource, the enclosed entity SHOULD be considered as a modified
        /// version of the one residing on the origin server.
        /// </summary>
        [StringValue("PUT")]
        PUT,

        /// <summary>
        /// The DELETE method requests that the origin server delete the resource
        /// identified by the Request-URI.
        /// </summary>
        [StringValue("DELETE")]
        DELETE,

        /// <summary>
        /// The TRACE method is used to invoke a remote, application-layer loop-back
        /// of the request message. The final recipient of the request SHOULD reflect
        /// the message received back to the client as the entity-body of a 200 (OK) response.
        /// </summary>
        [StringValue("TRACE")]
        TRACE,

        /// <summary>
        /// The OPTIONS method represents a request for information about the communication options
        /// available on the request/response chain identified by the Request-URI. This method allows
        /// the client to determine the options and/or requirements associated with a resource,
        /// or the capabilities of a server, without implying a resource action or initiating a
        /// resource retrieval.
        /// </summary>
        [StringValue("OPTIONS")]
        OPTIONS,
    }
}
