using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Command;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Providers;
using Brateria.Core.Utils;
using DomainEnums = Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.ExportFileNameSetting.Features.CreateExportFileNameSetting;

/// <summary>
/// Handles the command that creates or updates the export file name setting of a dossier.
/// </summary>
public class CreateExportFileNameSettingCommandHandler : IRequestHandler<CreateExportFileNameSettingCommand, CreateExportFileNameSettingResponseDto>
{
    private readonly IExportFileNameSettingRepository _exportFileNameRepository;
    private readonly IDossierRepository _dossierRepository;
    private readonly ICreator<FileNameSeparator, Domain.Entities.FileNameSeparator> _separatorCreator;
    private readonly ICreator<FileNameParts, DomainEnums.FileNameParts> _partsMappingCreator;
    private readonly ISignedInUserProvider _signedInUserProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateExportFileNameSettingCommandHandler"/> class.
    /// </summary>
    public CreateExportFileNameSettingCommandHandler(
        IExportFileNameSettingRepository exportFileNameRepository,
        ICreator<FileNameSeparator, Domain.Entities.FileNameSeparator> separatorCreator,
        ICreator<FileNameParts, DomainEnums.FileNameParts> partsMappingCreator,
        IDossierRepository dossierRepository, ISignedInUserProvider signedInUserProvider)
    {
        _exportFileNameRepository = exportFileNameRepository;
        _separatorCreator = separatorCreator;
        _partsMappingCreator = partsMappingCreator;
        _dossierRepository = dossierRepository;
        _signedInUserProvider = signedInUserProvider;
    }

    /// <inheritdoc/>
    public async Task<CreateExportFileNameSettingResponseDto> Handle(
        CreateExportFileNameSettingCommand request,
        CancellationToken cancellationToken)
    {
        if (request.ExportFileNameSetting is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.ExportFileNameSetting));
        }

        // The dossier is looked up within the signed-in user's tenant, so a dossier of another
        // tenant is treated as not found.
        var currentUser = await _signedInUserProvider.GetAsync();

        if (currentUser is null)
        {
            throw new RequiredPropertyIsNullException("user");
        }

        var dossier = await _dossierRepository.GetDossierByIdAsync(currentUser.Tenant.ExternalId, request.ExportFileNameSetting.DossierId);
        if (dossier == null)
        {
            throw new KeyNotFoundException($"Dossier with ID {request.ExportFileNameSetting.DossierId} not found.");
        }

        var restorType = await _separatorCreator.CreateAsync(request.ExportFileNameSetting.Separator);

        var restorTypeDto = await _partsMappingCreator.CreateAsync(request.ExportFileNameSetting.PartsMapping);

        // A template mapping that is not a JSON object of string values, the shape the setting is
        // read back as, is stored as an empty object instead of being rejected, so bad input
        // silently clears the mapping.
        string templateMapping = request.ExportFileNameSetting.TemplateMapping;

        if (JsonUtils.IsValidJson<Dictionary<string, string>>(templateMapping) == false)
        {
            templateMapping = "{}";
        }

        // On create the id is Guid.Empty and is expected to be set by the repository; on update it
        // reuses the existing setting's id so the same row is overwritten.
        // The dossier lookup does not load its setting, so the stored one is read by dossier id.
        var existingSetting = await _exportFileNameRepository.GetByDossierId(dossier.Id);

        var result = new Domain.Entities.ExportFileNameSetting
        {
            Id = existingSetting?.Id ?? Guid.Empty,
            Separator = restorType,
            TemplateMappingJson = templateMapping,
            DossierId = request.ExportFileNameSetting.DossierId,
            PartsMapping = restorTypeDto,
            Prefix = request.ExportFileNameSetting.Prefix,
            Suffix = request.ExportFileNameSetting.Suffix,
        };

        Guid? performResult;

        if (existingSetting == null)
        {
            performResult = await _exportFileNameRepository.Create(result);
        }
        else
        {
            performResult = await _exportFileNameRepository.Update(result);
        }

        // A null result from create or update is turned into an exception, so callers always get
        // an id on success.
        return performResult switch
        {
            null => throw new RequiredPropertyIsNullException("result"),
            _ => new CreateExportFileNameSettingResponseDto
            {
                Id = performResult.Value,
            },
        };
    }
}
