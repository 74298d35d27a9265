// Stand-in for the Foxit PDF SDK (foxit.pdf): replacement of the members this project calls; not the vendor's code.
// The licence call (foxit.common.Library.Initialize) always refuses. The PDF work is done by PDFsharp.
using System.Numerics;
using System.Runtime.InteropServices;
using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf.graphics;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace foxit.pdf
{
    /// <summary>A document read through a FileReaderCallback and written anew by SaveAs.</summary>
    public class PDFDoc : IDisposable
    {
        public enum SaveFlags
        {
            e_SaveFlagNoOriginal = 4
        }

        private const int BlockSize = 1 << 20;

        private readonly FileReaderCallback _reader;
        private PdfDocument? _document;

        public PDFDoc(FileReaderCallback file_read, bool is_async)
        {
            _reader = file_read;
        }

        /// <summary>Reads the whole file block by block; a failed read gives e_ErrFile, unreadable PDF e_ErrFormat.</summary>
        public ErrorCode Load(string? password)
        {
            var size = _reader.GetSize();
            if (size <= 0 || size > Array.MaxLength)
                return ErrorCode.e_ErrFile;

            var bytes = new byte[size];
            var buffer = Marshal.AllocHGlobal(BlockSize);
            try
            {
                for (long offset = 0; offset < size; offset += BlockSize)
                {
                    var length = (int)Math.Min(BlockSize, size - offset);
                    if (!_reader.ReadBlock(buffer, offset, (uint)length))
                        return ErrorCode.e_ErrFile;
                    Marshal.Copy(buffer, bytes, (int)offset, length);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            try
            {
                _document = password == null
                    ? PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify)
                    : PdfReader.Open(new MemoryStream(bytes), password, PdfDocumentOpenMode.Modify);
                return ErrorCode.e_ErrSuccess;
            }
            catch (Exception)
            {
                return ErrorCode.e_ErrFormat;
            }
        }

        public int GetPageCount() => Loaded.PageCount;

        public PDFPage GetPage(int index) => new(Loaded.Pages[index]);

        /// <summary>Writes the whole document to the path; content not generated on its page is not in it.</summary>
        public bool SaveAs(string file_path, int save_flags)
        {
            Loaded.Save(file_path);
            return true;
        }

        public void Dispose()
        {
            _document?.Dispose();
            _document = null;
            _reader.Release();
        }

        private PdfDocument Loaded => _document ?? throw new InvalidOperationException("The document has not been loaded.");
    }

    /// <summary>
    /// A page. Graphics objects inserted into it are drawn into its content by GenerateContent, after what the page
    /// already holds, in the order of their positions.
    /// </summary>
    public class PDFPage : IDisposable
    {
        private readonly PdfPage _page;
        private readonly List<GraphicsObject> _objects = new();
        private readonly HashSet<GraphicsObject> _generated = new();
        private bool _parsed;

        internal PDFPage(PdfPage page)
        {
            _page = page;
        }

        public void StartParse(int flags, object? pause, bool is_reparse)
        {
            _parsed = true;
        }

        /// <summary>Position 0 stands for the page's own content; object n is at position n.</summary>
        public long GetLastGraphicsObjectPosition(GraphicsObject.Type filter)
        {
            EnsureParsed();
            return _objects.Count;
        }

        /// <summary>Inserts the object after the given position and returns its own position.</summary>
        public long InsertGraphicsObject(long position_insert_after, GraphicsObject graphics_object)
        {
            EnsureParsed();
            var index = (int)Math.Clamp(position_insert_after, 0, _objects.Count);
            _objects.Insert(index, graphics_object);
            return index + 1;
        }

        /// <summary>Draws the inserted objects not drawn yet onto the page, each in its own content stream.</summary>
        public bool GenerateContent()
        {
            EnsureParsed();
            foreach (var graphicsObject in _objects.Where(o => !_generated.Contains(o)))
            {
                using (var gfx = XGraphics.FromPdfPage(_page, XGraphicsPdfPageOptions.Append))
                {
                    gfx.MultiplyTransform(ToGraphicsSpace(graphicsObject.Matrix));
                    graphicsObject.Draw(gfx);
                }

                WrapInMarkedContent(graphicsObject.GetMarkedContent());
                _generated.Add(graphicsObject);
            }

            return true;
        }

        public Rotation GetRotation() => (((_page.Rotate % 360) + 360) % 360) switch
        {
            90 => Rotation.e_Rotation90,
            180 => Rotation.e_Rotation180,
            270 => Rotation.e_Rotation270,
            _ => Rotation.e_Rotation0
        };

        /// <summary>Width of the media box in points, in the page's own (unrotated) space.</summary>
        public float GetWidth() => (float)_page.MediaBox.Width;

        public float GetHeight() => (float)_page.MediaBox.Height;

        public void Dispose()
        {
            _objects.Clear();
            _generated.Clear();
        }

        private void EnsureParsed()
        {
            if (!_parsed)
                throw new InvalidOperationException("The page has not been parsed.");
        }

        /// <summary>
        /// The object's matrix maps its own space (y up) to PDF user space (y up); XGraphics draws y down, taking y 0
        /// as user-space y = media box height, so flip on both sides.
        /// </summary>
        private XMatrix ToGraphicsSpace(Matrix3x2 m)
        {
            var flipIn = new XMatrix(1, 0, 0, -1, 0, 0);
            var objectMatrix = new XMatrix(m.M11, m.M12, m.M21, m.M22, m.M31, m.M32);
            var toPage = new XMatrix(1, 0, 0, -1, 0, _page.MediaBox.Height);
            return flipIn * objectMatrix * toPage;
        }

        /// <summary>Puts the content stream XGraphics just appended inside the object's marked-content items.</summary>
        private void WrapInMarkedContent(MarkedContent markedContent)
        {
            if (markedContent.Items.Count == 0)
                return;

            var content = (PdfContent)((PdfReference)_page.Contents.Elements[_page.Contents.Elements.Count - 1]).Value;
            var begin = string.Concat(markedContent.Items.Select(i => $"/{i.Tag} {i.Properties.ToPdf()} BDC\n"));
            var end = string.Concat(markedContent.Items.Select(_ => "\nEMC"));
            var body = content.Stream.UnfilteredValue;
            content.Elements.Remove("/Filter");
            content.Stream.Value = [.. System.Text.Encoding.ASCII.GetBytes(begin), .. body, .. System.Text.Encoding.ASCII.GetBytes(end + "\n")];
        }
    }
}
