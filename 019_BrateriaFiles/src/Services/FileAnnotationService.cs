/*
 * Stamps text onto every page of a PDF in place using the Foxit SDK. Annotate adds a "Docnr" line
 * and, on page one only, a filename. AnnotatePageNumber adds running page labels. Both methods
 * hold a slot from IFoxitDocumentGate throughout, read the source through
 * FoxitStreamFileReaderCallbackService, save to a random temp file in the same folder and then
 * File.Replace the original. SetTextObject builds a 10 pt Helvetica text object, measures its
 * width and places it with a matrix from GetTransformation that follows the page rotation.
 */
using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf;
using foxit.pdf.graphics;
using foxit.pdf.objects;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Files.Contracts.V1.Document.Enums;

namespace Brateria.Files.Services;

[ScopedLifetime]
public class FileAnnotationService : IFileAnnotationService
{
    private readonly IFoxItEngineService _foxItEngineService;
    private readonly IFoxitDocumentGate _foxitDocumentGate;

    public FileAnnotationService(IFoxItEngineService foxItEngineService, IFoxitDocumentGate foxitDocumentGate)
    {
        _foxItEngineService = foxItEngineService;
        _foxitDocumentGate = foxitDocumentGate;
    }

    public async Task Annotate(string filePath, string annotation, AnnotationPosition position, string firstPageFilename, CancellationToken cancellationToken)
    {
        // The lease is disposed only when the method ends, after the replace, so all file work
        // counts against the concurrency limit.
        using var documentLease = await _foxitDocumentGate.EnterAsync(cancellationToken);

        var tempPath = Path.Combine(Path.GetDirectoryName(filePath), $"{Guid.NewGuid():N}.pdf");
        try
        {
            using (var inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var streamReader = new FoxitStreamFileReaderCallbackService(inputStream))
            {
                // The document reads through the callback while it is in use, so the nesting keeps
                // the stream and reader open until the document has been disposed.
                using (var document = new PDFDoc(streamReader, false))
                {
                    var load = document.Load(null);
                    if (load != ErrorCode.e_ErrSuccess)
                        throw new InvalidOperationException($"Failed to load the document. Error code: {load}");
                    for (var i = 0; i < document.GetPageCount(); i++)
                    {
                        using var page = document.GetPage(i);
                        // The page is parsed before SetTextObject asks for its last graphics
                        // object position and inserts new objects.
                        page.StartParse(0, null, false);

                        var hasFirstPageFilename = i == 0 && !string.IsNullOrWhiteSpace(firstPageFilename);
                        if (hasFirstPageFilename)
                            SetTextObject(page, firstPageFilename, AnnotationPosition.LeftTop);

                        if (!string.IsNullOrWhiteSpace(annotation))
                        {
                            // If the filename already takes the first top-left line, the Docnr
                            // line moves down one line (12 pt) so the two do not overlap. On later
                            // pages, or at other positions, lineIndex stays 0.
                            var linesAbove = (hasFirstPageFilename && position == AnnotationPosition.LeftTop) ? 1 : 0;
                            SetTextObject(page, "Docnr " + annotation, position, linesAbove);
                        }
                    }

                    // Saving goes to the temp path because the source file is still open for
                    // reading through the stream.
                    document.SaveAs(tempPath, (int)PDFDoc.SaveFlags.e_SaveFlagNoOriginal);
                }

                // The reader swallows stream exceptions and reports them to Foxit only as failed
                // reads. This check runs after the document is disposed and turns a recorded error
                // into an exception, so the catch deletes the temp file and the original is not
                // replaced.
                ThrowIfReadFailed(streamReader, filePath);
            }

            File.Replace(tempPath, filePath, null);
        }
        catch
        {
            if (File.Exists(tempPath))
                File.Delete(tempPath);
            throw;
        }
    }

    public async Task<int> AnnotatePageNumber(string filePath, int offset, AnnotationPosition position, CancellationToken cancellationToken)
    {
        using var documentLease = await _foxitDocumentGate.EnterAsync(cancellationToken);

        var tempPath = Path.Combine(Path.GetDirectoryName(filePath), $"{Guid.NewGuid():N}.pdf");
        var page = 0;
        try
        {
            using (var inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var streamReader = new FoxitStreamFileReaderCallbackService(inputStream))
            {
                using (var document = new PDFDoc(streamReader, false))
                {
                    var load = document.Load(null);
                    if (load != ErrorCode.e_ErrSuccess)
                        throw new InvalidOperationException($"Failed to load the document. Error code: {load}");
                    while (page < document.GetPageCount())
                    {
                        using var documentPage = document.GetPage(page);
                        documentPage.StartParse(0, null, false);

                        // Each label is offset plus the zero-based page index, so an offset of 1
                        // on a three-page file gives p1, p2 and p3, formatted with the nl-NL
                        // culture.
                        var pageNumber = (offset + page).ToString(new System.Globalization.CultureInfo("nl-NL"));
                        SetTextObject(documentPage, $"p{pageNumber}", position);

                        page++;
                    }

                    document.SaveAs(tempPath, (int)PDFDoc.SaveFlags.e_SaveFlagNoOriginal);
                }

                ThrowIfReadFailed(streamReader, filePath);
            }

            File.Replace(tempPath, filePath, null);
            // After the loop, page equals the document's page count, and that count is what this
            // method returns.
            return page;
        }
        catch
        {
            if (File.Exists(tempPath))
                File.Delete(tempPath);
            throw;
        }
    }

    private static void ThrowIfReadFailed(FoxitStreamFileReaderCallbackService reader, string filePath)
    {
        // This is the first exception the stream raised during GetSize, ReadBlock or Release, if
        // there was one.
        var error = reader.FirstError;
        if (error is not null)
            throw new InvalidOperationException($"Failed to read the document while annotating '{filePath}'.", error);
    }

    private static void SetTextObject(PDFPage page, string annotation, AnnotationPosition position, int lineIndex = 0)
    {
        // Append after all existing graphics objects using the last object's position.
        var posObj = page.GetLastGraphicsObjectPosition(GraphicsObject.Type.e_TypeAll);

        using var textObject = TextObject.Create();
        textObject.SetFillColor(0xFF000000);

        const float annotationFontSize = 10f;
        using var state = new TextState();
        using var font = new foxit.common.Font("Helvetica", 0, foxit.common.Font.Charset.e_CharsetANSI, 0);
        {
            state.font_size = annotationFontSize;
            state.font = font;
            state.textmode = TextState.Mode.e_ModeFill;
            textObject.SetTextState(page, state, false, 400);

            // The width is the sum of the per-character widths. GetTransformation uses it to
            // right-align text at the right-hand positions.
            var text = annotation;
            textObject.SetText(text);

            var charCount = textObject.GetCharCount();
            float width = 0;

            for (var charIndex = 0; charIndex < charCount; charIndex++)
                width += textObject.GetCharWidthByIndex(charIndex);

            // The object is inserted first and transformed afterwards; the matrix moves it from
            // the origin to the computed position.
            page.InsertGraphicsObject(posObj, textObject);

            var matrix = GetTransformation(page, annotationFontSize, width, position, lineIndex);

            textObject.Transform(matrix, false);
            var markedContent = textObject.GetMarkedContent();
            // When marked content is present, the stamp is tagged as an Artifact, and
            // GenerateContent then writes the page's objects back into its content stream.
            if (markedContent != null)
            {
                var artifact = PDFDictionary.Create();
                markedContent.AddItem("Artifact", artifact);

                page.GenerateContent();
            }
        }
    }

    private static Matrix2D GetTransformation(PDFPage page, float fontSize, float textWidth, AnnotationPosition position, int lineIndex)
    {
        var rotation = page.GetRotation();
        var pageHeight = page.GetHeight();
        var pageWidth = page.GetWidth();

        // Coordinates are computed for an unrotated page, inset by fontSize + margin (15 pt) from
        // the edges. For example, LeftTop with lineIndex 1 on an 842 pt high page gives y = 842 -
        // 15 - 12 = 815 and x = 15. RightTop with 40 pt of text on a 595 pt wide page gives x =
        // 595 - 40 - 15 = 540.
        const float margin = 5f;

        // Each successive line sits (fontSize + 2) points further into the page body.
        var yOffset = lineIndex * (fontSize + 2f);
        float y = position switch
        {
            AnnotationPosition.LeftTop => pageHeight - (fontSize + margin) - yOffset,
            AnnotationPosition.RightTop => pageHeight - (fontSize + margin) - yOffset,
            AnnotationPosition.LeftBottom => fontSize + margin + yOffset,
            AnnotationPosition.RightBottom => fontSize + margin + yOffset,
            _ => pageHeight - (fontSize + margin) - yOffset,
        };

        float x = position switch
        {
            AnnotationPosition.LeftTop => fontSize + margin,
            AnnotationPosition.RightTop => pageWidth - textWidth - (fontSize + margin),
            AnnotationPosition.LeftBottom => fontSize + margin,
            AnnotationPosition.RightBottom => pageWidth - textWidth - (fontSize + margin),
            _ => fontSize + margin,
        };

        // Each rotation arm turns the text axes and moves the origin. For 180, both axes are
        // flipped and the origin goes to (pageWidth - x, pageHeight - y). Any other value falls
        // back to the unrotated matrix.
        var matrix = rotation switch
        {
            Rotation.e_Rotation0 => new Matrix2D(1, 0, 0, 1, x, y),
            Rotation.e_Rotation90 => new Matrix2D(0, 1, -1, 0, pageWidth - y, x),
            Rotation.e_Rotation180 => new Matrix2D(-1, 0, 0, -1, pageWidth - x, pageHeight - y),
            Rotation.e_Rotation270 => new Matrix2D(0, -1, 1, 0, y, pageHeight - x),
            _ => new Matrix2D(1, 0, 0, 1, x, y),
        };

        return matrix;
    }
}
