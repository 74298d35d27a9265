// Stand-in for Aspose.Cells: replacement of the members this project calls; not the vendor's code.
// The licence call (License.SetLicense) always refuses.
using System.Drawing;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public enum BackgroundType
    {
        None,
        /// <summary>
        /// Only two patterns exist here; Aspose.Cells has many more, such as the gray shades.
        /// </summary>
        Solid
    }

    /// <summary>General is the horizontal default; as a vertical alignment it is bottom, Excel's default.</summary>
    public enum TextAlignmentType
    {
        General,
        Left,
        /// <summary>
        /// Right, Top, Bottom and Justify are missing here, though Aspose.Cells has them, so
        /// right-aligned cells read back as General.
        /// </summary>
        Center
    }

    /// <summary>A cell style; ForegroundColor is the colour of a solid fill.</summary>
    public class Style
    {
        public BackgroundType Pattern { get; set; }

        public Color ForegroundColor { get; set; }

        public Font Font { get; } = new();

        public TextAlignmentType HorizontalAlignment { get; set; }

        public TextAlignmentType VerticalAlignment { get; set; }

        internal static Style From(IXLStyle source)
        {
            var style = new Style
            {
                Pattern = source.Fill.PatternType == XLFillPatternValues.Solid ? BackgroundType.Solid : BackgroundType.None,
                ForegroundColor = ToColor(source.Fill.BackgroundColor),
                HorizontalAlignment = source.Alignment.Horizontal switch
                {
                    XLAlignmentHorizontalValues.Left => TextAlignmentType.Left,
                    XLAlignmentHorizontalValues.Center => TextAlignmentType.Center,
                    _ => TextAlignmentType.General
                },
                VerticalAlignment = source.Alignment.Vertical == XLAlignmentVerticalValues.Center ? TextAlignmentType.Center : TextAlignmentType.General
            };
            style.Font.IsBold = source.Font.Bold;
            style.Font.Size = source.Font.FontSize;
            style.Font.Color = ToColor(source.Font.FontColor);
            style.Font.Name = source.Font.FontName;
            return style;
        }

        internal void ApplyTo(IXLStyle target)
        {
            target.Fill.PatternType = Pattern == BackgroundType.Solid ? XLFillPatternValues.Solid : XLFillPatternValues.None;
            if (Pattern == BackgroundType.Solid)
                target.Fill.BackgroundColor = XLColor.FromColor(ForegroundColor);
            target.Alignment.Horizontal = HorizontalAlignment switch
            {
                TextAlignmentType.Left => XLAlignmentHorizontalValues.Left,
                TextAlignmentType.Center => XLAlignmentHorizontalValues.Center,
                _ => XLAlignmentHorizontalValues.General
            };
            target.Alignment.Vertical = VerticalAlignment == TextAlignmentType.Center ? XLAlignmentVerticalValues.Center : XLAlignmentVerticalValues.Bottom;
            target.Font.Bold = Font.IsBold;
            target.Font.FontSize = Font.Size;
            if (!Font.Color.IsEmpty)
                target.Font.FontColor = XLColor.FromColor(Font.Color);
            target.Font.FontName = Font.Name;
        }

        /// <summary>Theme colours have no fixed value; they read as empty.</summary>
        private static Color ToColor(XLColor color) => color.ColorType == XLColorType.Theme ? Color.Empty : color.Color;
    }

    public class Font
    {
        public bool IsBold { get; set; }

        public double Size { get; set; }

        public Color Color { get; set; }

        public string Name { get; set; } = string.Empty;
    }
}
