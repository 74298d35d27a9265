/*
 * Immutable records that describe the filter choices a monitor view can offer: monitor areas, each
 * with its allowed container types, plus two separate status lists.
 */
using System;
using System.Collections.Generic;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record MonitorFilterResponseDto(
    IEnumerable<MonitorAreaDefinitionResponseDto> MonitorAreas,
    IEnumerable<SignatureStatusFilterResponseDto> SignatureStatuses,
    IEnumerable<SignatureStatusFilterResponseDto> SigningOrderStatuses);

public record MonitorAreaDefinitionResponseDto(
    Guid MonitorAreaId,
    string Name,
    IEnumerable<StorageContainerTypeFilterResponseDto> ContainerTypes);

/// <summary>
/// FileType and FileTypeName are nullable, so an entry can name a dossier type without any file
/// type.
/// </summary>
public record StorageContainerTypeFilterResponseDto(
    Guid DossierType,
    Guid? FileType,
    string DossierTypeName,
    string? FileTypeName);
