/*
 * Holds the route strings for the files API: two base routes and relative export routes, whose
 * {exportId:guid} segment matches only GUID values in ASP.NET Core routing.
 */
namespace Brateria.Files.Contracts.V1.Constants;

public class FilesRouteConstants
{
    public const string File = "api/files/v1/file";
    public const string FileGetByExternalId = "GetByExternalId";
    public const string DossierExportDownload = "export/download";
    public const string DossierExportDownloadPart = "export/download/part";
    public const string DossierExportCleanup = "export/download/cleanup";
    public const string DossierExportByIdDownload = "export/{exportId:guid}/download";
    /// <summary>
    /// partId has no route constraint, so any text segment matches it.
    /// </summary>
    public const string DossierExportByIdDownloadPart = "export/{exportId:guid}/download/part/{partId}";
    public const string User = "api/files/v1/user";
}
