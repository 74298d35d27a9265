/*
 * Saves an export file-name setting for one dossier and reads it back. A second save for the same
 * dossier must return the same Id and replace every value. A third save shows that a template
 * mapping holding JSON of another shape reads back as an empty mapping.
 */
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Command;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Query;
using Brateria.Tests.Dossiers.Document;

namespace Brateria.Tests.Dossiers.ExportFileNameSettings;

/// <summary>
/// Job O's export file names: a dossier's setting is stored, read back, and a second save
/// overwrites the same setting.
/// </summary>
public sealed class ExportFileNameSettingJobTests
{
    [Fact]
    public async Task The_setting_is_stored_read_back_and_overwritten_in_place()
    {
        // `DocumentHost` supplies the host together with a dossier that already exists, and the
        // discard `using` disposes the host when the test ends.
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;

        var created = await host.Send(new CreateExportFileNameSettingCommand
        {
            ExportFileNameSetting = new CreateExportFileNameSettingRequestDto
            {
                DossierId = dossierId, Separator = FileNameSeparator.Underscore,
                PartsMapping = FileNameParts.DocNumber | FileNameParts.FileName, TemplateMapping = "{\"DocNumber\":\"Nr\"}", Prefix = "WOO"
            }
        });
        var first = await host.Send(new GetExportFileNameSettingByDossierIdQuery { DossierId = dossierId });
        var updated = await host.Send(new CreateExportFileNameSettingCommand
        {
            ExportFileNameSetting = new CreateExportFileNameSettingRequestDto
            {
                DossierId = dossierId, Separator = FileNameSeparator.Dash, PartsMapping = FileNameParts.Id, TemplateMapping = "geen json"
            }
        });
        var second = await host.Send(new GetExportFileNameSettingByDossierIdQuery { DossierId = dossierId });

        // The `Underscore` separator enum is read back as the character '_', and the `Dash` value
        // is later read back as '-'.
        Assert.Equal('_', first.Separator);
        Assert.Equal(FileNameParts.DocNumber | FileNameParts.FileName, first.PartsMapping);
        // The template mapping is stored as a JSON string and read back as a dictionary keyed by
        // the part name.
        Assert.Equal("Nr", first.TemplateMapping!["DocNumber"]);
        Assert.Equal("WOO", first.Prefix);
        // The same Id on the second save means the setting was overwritten rather than added as a
        // second row.
        Assert.Equal(created.Id, updated.Id);
        Assert.Equal('-', second.Separator);
        Assert.Equal(FileNameParts.Id, second.PartsMapping);
        // The text "geen json" does not parse as JSON, so the mapping reads back empty. The second
        // save sets no prefix, so the first save's "WOO" is not kept.
        Assert.Empty(second.TemplateMapping!);
        Assert.Null(second.Prefix);

        // JSON of another shape is cleared like text that is no JSON, and the setting still reads.
        await host.Send(new CreateExportFileNameSettingCommand
        {
            ExportFileNameSetting = new CreateExportFileNameSettingRequestDto
            {
                DossierId = dossierId, Separator = FileNameSeparator.Dash, PartsMapping = FileNameParts.Id, TemplateMapping = "{\"DocNumber\":1}"
            }
        });
        Assert.Empty((await host.Send(new GetExportFileNameSettingByDossierIdQuery { DossierId = dossierId })).TemplateMapping!);
    }
}
