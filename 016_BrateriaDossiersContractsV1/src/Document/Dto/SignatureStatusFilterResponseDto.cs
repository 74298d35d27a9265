/*
 * Id and display name pair, reused for both signature statuses and signing order statuses.
 */
using System;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record SignatureStatusFilterResponseDto(Guid Id, string Name);
