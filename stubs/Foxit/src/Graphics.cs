// Stand-in for the Foxit PDF SDK (foxit.pdf.graphics, foxit.pdf.objects): replacement of the members this project
// calls; not the vendor's code. The licence call (foxit.common.Library.Initialize) always refuses.
using System.Numerics;
using foxit.common;
using foxit.common.fxcrt;
using PdfSharp.Drawing;

namespace foxit.pdf.graphics
{
    public abstract class GraphicsObject : IDisposable
    {
        public enum Type
        {
            e_TypeAll = 0
        }

        private readonly MarkedContent _markedContent = new();

        internal Matrix3x2 Matrix { get; private set; } = Matrix3x2.Identity;

        internal uint FillColor { get; private set; } = 0xFF000000;

        /// <summary>Fill colour as 0xAARRGGBB.</summary>
        public void SetFillColor(uint color)
        {
            FillColor = color;
        }

        /// <summary>Applies the matrix after the object's current one.</summary>
        public bool Transform(Matrix2D matrix, bool need_transform_clippath)
        {
            Matrix *= new Matrix3x2(matrix.a, matrix.b, matrix.c, matrix.d, matrix.e, matrix.f);
            return true;
        }

        public MarkedContent GetMarkedContent() => _markedContent;

        /// <summary>Draws the object at the origin of its own space (x right, y down in XGraphics terms).</summary>
        internal abstract void Draw(XGraphics gfx);

        public void Dispose()
        {
        }
    }

    /// <summary>A line of text, drawn with its baseline starting at the origin of its own space.</summary>
    public class TextObject : GraphicsObject
    {
        private string _text = string.Empty;
        private XFont? _font;

        private TextObject()
        {
        }

        public static TextObject Create() => new();

        public void SetTextState(PDFPage page, TextState text_state, bool is_italic, int weight)
        {
            if (text_state.font == null)
                throw new ArgumentException("The text state has no font.", nameof(text_state));

            FontFiles.Register();
            var style = (weight >= 700 ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (is_italic ? XFontStyleEx.Italic : XFontStyleEx.Regular);
            _font = new XFont(text_state.font.Name, text_state.font_size, style);
        }

        public void SetText(string text)
        {
            _text = text;
        }

        public int GetCharCount() => _text.Length;

        /// <summary>Advance width of the character in points, at the font size of the text state.</summary>
        public float GetCharWidthByIndex(int char_index)
        {
            var gfx = XGraphics.CreateMeasureContext(new XSize(1, 1), XGraphicsUnit.Point, XPageDirection.Downwards);
            return (float)gfx.MeasureString(_text[char_index].ToString(), Font).Width;
        }

        internal override void Draw(XGraphics gfx)
        {
            var brush = new XSolidBrush(XColor.FromArgb((int)(FillColor >> 24), (int)((FillColor >> 16) & 0xFF), (int)((FillColor >> 8) & 0xFF), (int)(FillColor & 0xFF)));
            gfx.DrawString(_text, Font, brush, 0, 0, XStringFormats.BaseLineLeft);
        }

        private XFont Font => _font ?? throw new InvalidOperationException("The text state has not been set.");
    }

    public class TextState : IDisposable
    {
        public enum Mode
        {
            e_ModeFill = 0
        }

        public float font_size { get; set; }

        public Font? font { get; set; }

        public Mode textmode { get; set; } = Mode.e_ModeFill;

        public void Dispose()
        {
        }
    }

    /// <summary>Marked-content items (tag and properties) the object is drawn inside, outermost first.</summary>
    public class MarkedContent
    {
        internal List<(string Tag, objects.PDFDictionary Properties)> Items { get; } = new();

        public int AddItem(string tag_name, objects.PDFDictionary property_dict)
        {
            Items.Add((tag_name, property_dict));
            return Items.Count - 1;
        }
    }
}

namespace foxit.pdf.objects
{
    /// <summary>A property dictionary; the project only creates empty ones.</summary>
    public class PDFDictionary
    {
        private PDFDictionary()
        {
        }

        public static PDFDictionary Create() => new();

        internal string ToPdf() => "<<>>";
    }
}
