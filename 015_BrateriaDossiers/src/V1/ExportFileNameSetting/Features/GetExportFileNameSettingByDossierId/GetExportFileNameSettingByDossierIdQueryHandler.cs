/*
 * Reads the export file name setting stored for a dossier and converts it to the response shape.
 * The repository lookup runs first, and when no setting exists the handler returns null without
 * calling either creator. Otherwise the separator becomes a character, the domain part flags
 * become contract flags and the stored template JSON becomes a dictionary, while prefix and suffix
 * pass through unchanged.
 */
using System.Text.Json;
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Query;
using Brateria.Dossiers.Domain.Abstractions;
using DomaiFileNameParts = Brateria.Dossiers.Domain.Enums.FileNameParts;

namespace Brateria.Dossiers.V1.ExportFileNameSetting.Features.GetExportFileNameSettingByDossierId;

/// <summary>
/// Handles the query.
/// </summary>
public class GetExportFileNameSettingByDossierIdQueryHandler
    : IRequestHandler<GetExportFileNameSettingByDossierIdQuery, GetExportFileNameSettingResponseDto>
{
    private readonly IExportFileNameSettingRepository _exportFileNameRepository;
    /// <summary>
    /// Gives the char returned to callers for the stored separator enum, and throws for a separator
    /// that has no character.
    /// </summary>
    private readonly ICreator<Domain.Entities.FileNameSeparator, char> _separatorCreator;
    /// <summary>
    /// Maps stored domain part flags back to contract flags, and throws when a set flag has no
    /// mapping.
    /// </summary>
    private readonly ICreator<DomaiFileNameParts, FileNameParts> _partsMappingCreator;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetExportFileNameSettingByDossierIdQueryHandler"/> class.
    /// </summary>
    public GetExportFileNameSettingByDossierIdQueryHandler(
       IExportFileNameSettingRepository exportFileNameRepository,
       ICreator<Domain.Entities.FileNameSeparator, char> separatorCreator,
       ICreator<DomaiFileNameParts, FileNameParts> partsMappingCreator)
    {
        _exportFileNameRepository = exportFileNameRepository;
        _separatorCreator = separatorCreator;
        _partsMappingCreator = partsMappingCreator;
    }

    /// <inheritdoc />
    public async Task<GetExportFileNameSettingResponseDto?> Handle(
        GetExportFileNameSettingByDossierIdQuery request,
        CancellationToken cancellationToken)
    {
        var result = await _exportFileNameRepository.GetByDossierId(request.DossierId);
        if (result is null)
        {
            // A dossier without a setting is answered with a null response, not an exception, so
            // callers must handle null.
            return null;
        }

        // Either conversion can throw for a value it does not know, and the query then fails as a
        // whole instead of returning a partial response.
        var mappedSeparator = await _separatorCreator.CreateAsync(result.Separator);
        var mappedParts = await _partsMappingCreator.CreateAsync(result.PartsMapping);

        // A null or empty stored template mapping becomes a null dictionary rather than an empty
        // one; otherwise the JSON is a flat object of string to string, as create stores it.
        return new GetExportFileNameSettingResponseDto
        {
            Separator = mappedSeparator,
            PartsMapping = mappedParts,
            TemplateMapping = string.IsNullOrEmpty(result.TemplateMappingJson)
                ? null
                : JsonSerializer.Deserialize<Dictionary<string, string>>(result.TemplateMappingJson!),
            Prefix = result.Prefix,
            Suffix = result.Suffix,
        };
    }
}
