/*
 * Checks two Files rules. First, the database-backed storage keeps an upload out of the folders
 * and can still extract a zip on request. Second, CreateUserCommandValidator rejects an empty user
 * id but accepts a missing one.
 */
using System.IO.Compression;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Files.Contracts.V1.Tenant.Command;
using Brateria.Files.Contracts.V1.Tenant.Dto;
using Brateria.Files.Contracts.V1.User.Command;
using Brateria.Files.Contracts.V1.User.Dto;
using Brateria.Files.V1.User.CommandValidators;

namespace Brateria.Tests.Files;

public sealed class FilesRulesTests
{
    [Fact]
    public async Task The_database_storage_keeps_the_content_in_its_row_and_extracts_a_zip_on_request()
    {
        // databaseStorage swaps DatabaseFileStorageService in place of the disk storage.
        using var host = new FilesHost(databaseStorage: true);
        var tenant = Guid.NewGuid();
        // Creates the tenant first, so that the upload's ExternalTenantId refers to an existing
        // tenant.
        await host.Send(new CreateTenantCommand { Tenant = new CreateTenantRequestDto { ExternalTenantId = tenant } });
        using var zip = new MemoryStream();
        // leaveOpen true keeps zip usable after the archive is disposed; disposing the archive
        // writes the central directory, so zip.ToArray() must come after this block.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            await using var entry = archive.CreateEntry("mail/body.txt").Open();
            await entry.WriteAsync("hallo"u8.ToArray());
        }
        var id = Guid.NewGuid();

        await host.Send(new CreateOrUpdateFileUnauthorizedCommand
        {
            File = new CreateOrUpdateFileUnauthorizedRequestDto
            {
                DossierId = 4, FileExternalId = id, ExternalTenantId = tenant, FormFile = FilesHost.Upload("mail.zip", zip.ToArray(), "application/zip")
            }
        });

        // An empty FilesRoot shows that the content was not written to disk.
        Assert.Empty(Directory.GetFileSystemEntries(host.Settings.FilesRoot));
        // With ShouldExtract, the query returns a folder holding the unzipped entries, with each
        // entry's subfolder kept.
        var folder = await host.Send(new GetFilePathByExternalIdQuery { ExternalId = id, ShouldExtract = true });
        Assert.Equal("hallo", await File.ReadAllTextAsync(Path.Combine(folder, "mail", "body.txt")));
        Directory.Delete(folder, true);

        await host.Send(new DeleteFileCommand { File = new DeleteFileRequestDto { DossierId = 4, ExternalReferenceId = id } });

        // After the delete, a lookup by external id yields null instead of throwing.
        Assert.Null(await host.Send(new GetFileByExternalIdQuery { ExternalId = id }));
    }

    [Fact]
    public void A_user_with_an_empty_external_id_is_invalid_but_absent_ids_are_left_to_the_handler()
    {
        // The validator is built directly, without a host, because it takes no dependencies.
        var validator = new CreateUserCommandValidator();

        var empty = validator.Validate(new CreateUserCommand { User = new CreateUserRequestDto { ExternalUserId = Guid.Empty, ExternalTenantId = Guid.NewGuid() } });
        var absent = validator.Validate(new CreateUserCommand { User = new CreateUserRequestDto() });

        // Guid.Empty yields exactly one error, on the path ending in .Value; a default DTO with no
        // ids yields none.
        Assert.Equal("User.ExternalUserId.Value", Assert.Single(empty.Errors).PropertyName);
        Assert.True(absent.IsValid);
    }
}
