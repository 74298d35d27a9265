/*
 * Declares the file operations the dossier manager depends on: storing an uploaded file against a
 * document and dossier, and reading stored files, manuals and markdown content back.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.DossierManager.Abstractions;

public interface IFileService
{
    Task CreateFile(Guid documentId, int dossierId, IFormFile file, FileType fileType);
    /// <summary>
    /// Same as the other overload, but also takes an external tenant id.
    /// </summary>
    Task CreateFile(Guid documentId, Guid externalTenantId, int dossierId, IFormFile file, FileType fileType);
    Task<string> GetFilePath(FileType fileType, Guid documentId);
    Task<GetFileResponseDto> GetFile(FileType fileType, Guid documentId);
    /// <summary>
    /// Both lookups by file name can return null.
    /// </summary>
    Task<Stream?> GetManualAsync(string fileName);
    Task<string?> GetMarkDownContent(string fileName);
}
