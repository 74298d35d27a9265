/*
 * Checks how the Files module keeps uploaded case files: each upload is written under
 * FilesRoot/tenant/dossier as its external id plus the upload's extension, with a row that the
 * path and file queries read back. Tests cover the unauthorized upload, which names the tenant in
 * the request, and the signed-in upload, where the host's identity from FilesHost.SignedIn
 * supplies tenant and user. In both, a second upload with the same id replaces the stored file,
 * even with another extension. Removal is checked both through the delete command and through the
 * document-files-deleted notification.
 */
using Brateria.Dossiers.Contracts.V1.Document.Notifications;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Files.Contracts.V1.Tenant.Command;
using Brateria.Files.Contracts.V1.Tenant.Dto;
using Brateria.Files.Contracts.V1.User.Command;
using Brateria.Files.Contracts.V1.User.Dto;
using Brateria.Files.Repository;

namespace Brateria.Tests.Files;

/// <summary>
/// Case files kept on disk under FilesRoot/tenant/dossier, with their rows in the Files context.
/// </summary>
public sealed class FileStorageTests
{
    /// <summary>
    /// A tenant must exist before uploads for it are accepted; its external id also becomes a
    /// folder in the storage path.
    /// </summary>
    private static async Task<Guid> CreateTenant(FilesHost host)
    {
        var tenantId = Guid.NewGuid();
        await host.Send(new CreateTenantCommand { Tenant = new CreateTenantRequestDto { ExternalTenantId = tenantId } });
        return tenantId;
    }

    /// <summary>
    /// Always dossier 7, with the tenant given in the request and not taken from a signed-in user.
    /// </summary>
    private static Task UploadUnauthorized(FilesHost host, Guid tenantId, Guid fileId, string fileName, byte[] content) =>
        host.Send(new CreateOrUpdateFileUnauthorizedCommand
        {
            File = new CreateOrUpdateFileUnauthorizedRequestDto
            {
                DossierId = 7, FileExternalId = fileId, ExternalTenantId = tenantId, FormFile = FilesHost.Upload(fileName, content)
            }
        });

    [Fact]
    public async Task An_uploaded_file_is_stored_on_disk_read_back_by_id_and_deleted_with_its_row()
    {
        using var host = new FilesHost();
        var tenantId = await CreateTenant(host);
        var fileId = Guid.NewGuid();

        await UploadUnauthorized(host, tenantId, fileId, "brief.pdf", [1, 2, 3]);

        // The stored name is the external id plus the uploaded extension, not the original file
        // name.
        var expectedPath = Path.Combine(host.Settings.FilesRoot, tenantId.ToString(), "7", $"{fileId}.pdf");
        Assert.Equal(expectedPath, await host.Send(new GetFilePathByExternalIdQuery { ExternalId = fileId }));
        var file = await host.Send(new GetFileByExternalIdQuery { ExternalId = fileId });
        Assert.Equal((".pdf", "application/pdf", 7), (file.Extension, file.ContentType, file.DossierId));
        using (var content = new MemoryStream())
        {
            // The FileContent stream is disposed here once its bytes are copied.
            await using (file.FileContent) await file.FileContent!.CopyToAsync(content);
            Assert.Equal(new byte[] { 1, 2, 3 }, content.ToArray());
        }

        // The delete command needs the dossier as well as the file's external id.
        await host.Send(new DeleteFileCommand { File = new DeleteFileRequestDto { DossierId = 7, ExternalReferenceId = fileId } });

        Assert.False(File.Exists(expectedPath));
        // Once the row is gone, the file query returns null.
        Assert.Null(await host.Send(new GetFileByExternalIdQuery { ExternalId = fileId }));
    }

    [Fact]
    public async Task A_reupload_with_another_extension_replaces_the_stored_file()
    {
        using var host = new FilesHost();
        var tenantId = await CreateTenant(host);
        var fileId = Guid.NewGuid();

        await UploadUnauthorized(host, tenantId, fileId, "brief.docx", [1]);
        // Same id with a .pdf upload after a .docx one; only the .pdf file may remain on disk.
        await UploadUnauthorized(host, tenantId, fileId, "brief.pdf", [2]);

        var folder = Path.Combine(host.Settings.FilesRoot, tenantId.ToString(), "7");
        Assert.Equal([$"{fileId}.pdf"], Directory.GetFiles(folder).Select(Path.GetFileName));
        Assert.EndsWith(".pdf", await host.Send(new GetFilePathByExternalIdQuery { ExternalId = fileId }));
    }

    [Fact]
    public async Task An_upload_for_an_unknown_tenant_is_refused_with_the_resource_message()
    {
        using var host = new FilesHost();
        var tenantId = Guid.NewGuid();

        // No tenant was created, so the upload fails with NotSupportedException and the tenant id
        // in its message.
        var error = await Assert.ThrowsAsync<NotSupportedException>(() => UploadUnauthorized(host, tenantId, Guid.NewGuid(), "brief.pdf", [1]));

        Assert.Equal($"The Tenant.Id '{tenantId}' doesn't exist", error.Message);
    }

    [Fact]
    public async Task A_signed_in_upload_goes_to_the_users_tenant_and_a_known_file_is_kept()
    {
        var tenantId = Guid.NewGuid();
        var userId = Guid.NewGuid();
        // The host's identity is built from these ids, and the tenant and user are then created
        // with the same ids.
        using var host = new FilesHost(FilesHost.SignedIn(tenantId, userId));
        await host.Send(new CreateTenantCommand { Tenant = new CreateTenantRequestDto { ExternalTenantId = tenantId } });
        var created = await host.Send(new CreateUserCommand { User = new CreateUserRequestDto { ExternalTenantId = tenantId, ExternalUserId = userId } });
        // Creating the same user again returns the existing UserId and not a new one.
        var again = await host.Send(new CreateUserCommand { User = new CreateUserRequestDto { ExternalTenantId = tenantId, ExternalUserId = userId } });
        Assert.Equal(created.UserId, again.UserId);
        var fileId = Guid.NewGuid();

        // Two uploads with the same id and name; the second must update the first and not add a
        // file.
        foreach (var content in new byte[][] { [1], [2] })
        {
            await host.Send(new CreateOrUpdateFileCommand
            {
                File = new CreateOrUpdateFileRequestDto { DossierId = 3, FileExternalId = fileId, FormFile = FilesHost.Upload("scan.pdf", content) }
            });
        }

        var path = Path.Combine(host.Settings.FilesRoot, tenantId.ToString(), "3", $"{fileId}.pdf");
        Assert.Equal(path, await host.Send(new GetFilePathByExternalIdQuery { ExternalId = fileId }));
        // Exactly one DiskFile row is left for dossier 3; the repository is reached through the
        // host's With helper.
        Assert.Single(await host.With<IFileRepository, IReadOnlyCollection<Brateria.Files.DbModel.DiskFile>>(r => r.GetDiskFilesByDossierIdAsync(3)));
    }

    [Fact]
    public async Task A_signed_in_reupload_with_another_extension_replaces_the_stored_file()
    {
        var tenantId = Guid.NewGuid();
        var userId = Guid.NewGuid();
        using var host = new FilesHost(FilesHost.SignedIn(tenantId, userId));
        await host.Send(new CreateTenantCommand { Tenant = new CreateTenantRequestDto { ExternalTenantId = tenantId } });
        await host.Send(new CreateUserCommand { User = new CreateUserRequestDto { ExternalTenantId = tenantId, ExternalUserId = userId } });
        var fileId = Guid.NewGuid();

        // The signed-in path must also replace the stored file when only the extension changes.
        foreach (var name in new[] { "brief.docx", "brief.pdf" })
        {
            await host.Send(new CreateOrUpdateFileCommand
            {
                File = new CreateOrUpdateFileRequestDto { DossierId = 3, FileExternalId = fileId, FormFile = FilesHost.Upload(name, [1]) }
            });
        }

        var folder = Path.Combine(host.Settings.FilesRoot, tenantId.ToString(), "3");
        Assert.Equal([$"{fileId}.pdf"], Directory.GetFiles(folder).Select(Path.GetFileName));
        Assert.EndsWith(".pdf", await host.Send(new GetFilePathByExternalIdQuery { ExternalId = fileId }));
    }

    [Fact]
    public async Task Deleting_documents_removes_their_file_rows_and_the_files_on_disk()
    {
        using var host = new FilesHost();
        var tenantId = await CreateTenant(host);
        // Two files are stored, and only one of them is named in the notification.
        var (deleted, kept) = (Guid.NewGuid(), Guid.NewGuid());
        await UploadUnauthorized(host, tenantId, deleted, "a.pdf", [1]);
        await UploadUnauthorized(host, tenantId, kept, "b.pdf", [2]);
        // The path is read before publishing, since the file query finds nothing afterwards.
        var deletedPath = await host.Send(new GetFilePathByExternalIdQuery { ExternalId = deleted });

        // The notification alone removes the named files' rows and their files on disk.
        await host.Publish(new DocumentFilesDeletedNotification { DeletedFileIds = [deleted] });

        Assert.False(File.Exists(deletedPath));
        Assert.Null(await host.Send(new GetFileByExternalIdQuery { ExternalId = deleted }));
        // The file not named in the notification keeps its row and its file.
        Assert.True(File.Exists(await host.Send(new GetFilePathByExternalIdQuery { ExternalId = kept })));
    }
}
