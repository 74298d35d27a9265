/*
 * Stamps annotation text or page numbers onto a file at a chosen position, with cancellation
 * support.
 */
namespace Brateria.Files.Services;

using Contracts.V1.Document.Enums;

public interface IFileAnnotationService
{
    Task Annotate(string filePath, string annotation, AnnotationPosition position, string firstPageFilename, CancellationToken cancellationToken);
    /// <summary>
    /// Numbering begins from the given offset, and the method returns an int result.
    /// </summary>
    Task<int> AnnotatePageNumber(string filePath, int offset, AnnotationPosition position, CancellationToken cancellationToken);
}
