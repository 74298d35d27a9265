// Stand-in for Aspose.Pdf: replacement of the members this project calls; not the vendor's code.
// The licence call always refuses: License.SetLicense throws whatever file it is given. The PDF work is done by PDFsharp.
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    public class License
    {
        /// <summary>Always refuses, as an invalid licence would: no file, key or setting is accepted.</summary>
        public void SetLicense(string licenseName)
            => throw new InvalidOperationException($"The licence '{licenseName}' is not valid.");
    }

    /// <summary>A PDF file read whole on opening (the file is not held) and written anew by Save.</summary>
    public class Document : IDisposable
    {
        private readonly PdfDocument _document;

        public Document(string filename)
        {
            _document = PdfReader.Open(filename, PdfDocumentOpenMode.Modify);
            Info = new DocumentInfo(_document.Info);
            Metadata = new Metadata(_document.Info);
        }

        public DocumentInfo Info { get; }

        public Metadata Metadata { get; }

        public void Save(string outputFileName) => _document.Save(outputFileName);

        public void Dispose() => _document.Dispose();
    }

    public class DocumentInfo
    {
        private readonly PdfDocumentInformation _info;

        internal DocumentInfo(PdfDocumentInformation info)
        {
            _info = info;
        }

        public string Title
        {
            get => _info.Title;
            set => _info.Title = value;
        }
    }

    /// <summary>
    /// The XMP metadata. PDFsharp writes the XMP packet anew on every save from the document information, so a
    /// property is set through the information entry it is written from: dc:title from the title.
    /// </summary>
    public class Metadata
    {
        private const string DublinCore = "http://purl.org/dc/elements/1.1/";

        private readonly PdfDocumentInformation _info;
        private readonly Dictionary<string, string> _namespaces = new()
        {
            ["dc"] = DublinCore,
            ["pdf"] = "http://ns.adobe.com/pdf/1.3/",
            ["xmp"] = "http://ns.adobe.com/xap/1.0/"
        };

        internal Metadata(PdfDocumentInformation info)
        {
            _info = info;
        }

        /// <summary>Sets a property by prefixed name; the prefix must be registered.</summary>
        public string this[string key]
        {
            set
            {
                var colon = key.IndexOf(':');
                var prefix = colon > 0 ? key[..colon] : string.Empty;
                if (!_namespaces.TryGetValue(prefix, out var namespaceUri))
                    throw new ArgumentException($"The namespace prefix of '{key}' is not registered.", nameof(key));

                if (namespaceUri == DublinCore && key[(colon + 1)..] == "title")
                    _info.Title = value;
                else
                    throw new NotSupportedException($"The XMP property '{key}' is not written from the document information.");
            }
        }

        public void RegisterNamespaceUri(string prefix, string uri) => _namespaces[prefix] = uri;
    }
}
