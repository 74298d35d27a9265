/*
 * Reads and saves the export file name settings of a single dossier through the dossiers API.
 * Reading queries by dossier id and maps the response into a view model, using the injected
 * creator to turn the stored char separator into a FileNameSeparator. Saving posts a create
 * command that carries the full setting. Both calls share one base path.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Command;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Query;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Services;

[ScopedLifetime]
public class ExportFileNameSettingService : IExportFileNameSettingService
{
    private readonly IDownstreamApiHandler _downstreamApi;
    private readonly ICreator<char, FileNameSeparator> _separatorCreator;

    private readonly string _basePath = "api/dossiers/v1/ExportFileNameSetting";

    public ExportFileNameSettingService(IDownstreamApiHandler downstreamApi,
        ICreator<char, FileNameSeparator> separatorCreator)
    {
        _downstreamApi = downstreamApi;
        _separatorCreator = separatorCreator;
    }

    public async Task<ExportFileNameSettingViewModel?> GetByDossierId(int dossierId)
    {
        var query = new GetExportFileNameSettingByDossierIdQuery()
        {
            DossierId = dossierId
        };

        var result = await _downstreamApi.GetAsync<GetExportFileNameSettingByDossierIdQuery, GetExportFileNameSettingResponseDto?>(query, _basePath);

        // A missing setting gives the caller null, not an empty view model, so callers must handle
        // the case where no setting exists.
        if (result == null)
        {
            return null;
        }

        var viewModel = new ExportFileNameSettingViewModel
        {
            FileNameParts = result.PartsMapping,
            Separator = await _separatorCreator.CreateAsync(result.Separator),
            Suffix = result.Suffix,
            Prefix = result.Prefix
        };

        return viewModel;
    }

    public async Task UpdateExportFileNameSetting(int dossierId, FileNameSeparator separator, FileNameParts fileNameParts,
        string json, string prefix, string suffix)
    {
        // Updating is done by posting a create command that holds the whole setting. The json
        // argument goes into TemplateMapping, and the typed response is dropped.
        var command = new CreateExportFileNameSettingCommand()
        {
            ExportFileNameSetting = new CreateExportFileNameSettingRequestDto()
            {
                DossierId = dossierId,
                Separator = separator,
                PartsMapping = fileNameParts,
                TemplateMapping = json,
                Prefix = prefix,
                Suffix = suffix
            }
        };

        await _downstreamApi.PostAsync<CreateExportFileNameSettingCommand, CreateExportFileNameSettingResponseDto?>(command, _basePath);
    }
}
