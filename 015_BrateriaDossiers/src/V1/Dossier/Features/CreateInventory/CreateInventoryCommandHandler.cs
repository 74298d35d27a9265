/*
 * Builds the inventory list for a dossier, one item per document. The handler first requires the
 * three include flags and turns them into a set of excluded file types. It then resolves the
 * tenant, loads the dossier, and reads either all of the dossier's documents or only the selected
 * ones. Each document is mapped to a numbered item, and email documents get their sender and
 * receiver filled in. The whole run is timed and the elapsed time is logged.
 */
using System.Diagnostics;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Providers;

namespace Brateria.Dossiers.V1.Dossier.Features.CreateInventory;

internal sealed class CreateInventoryCommandHandler(
	IDocumentRepository documentRepository,
    IEmailRepository emailRepository,
    ICreator<Domain.Entities.Document, InventoryItemDto> inventoryItemCreator,
	ILogger<CreateInventoryCommandHandler> logger,
    ISignedInUserProvider userProvider,
    IDossierRepository dossierRepository)
	: IRequestHandler<CreateInventoryCommand, CreateInventoryResponseDto>
{
	private readonly ICreator<Domain.Entities.Document, InventoryItemDto> _inventoryItemCreator = inventoryItemCreator;
	private readonly IDocumentRepository _documentRepository = documentRepository;
	private readonly IDossierRepository _dossierRepository = dossierRepository;
    private readonly IEmailRepository _emailRepository = emailRepository;
    private readonly ILogger<CreateInventoryCommandHandler> _logger = logger;
	private readonly ISignedInUserProvider _userProvider = userProvider;

	public async Task<CreateInventoryResponseDto> Handle(CreateInventoryCommand request, CancellationToken cancellationToken)
	{
		// Each of the three nullable include flags must be set, and any null flag throws before
		// any repository call is made.
		if (request.Inventory == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.Inventory));
		}

		if (request.Inventory.IncludeAnonymizedFiles == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.Inventory.IncludeAnonymizedFiles));
		}

		if (request.Inventory.IncludeIntermediateFiles == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.Inventory.IncludeIntermediateFiles));
		}

		if (request.Inventory.IncludeOriginalFiles == null)
		{
			throw new RequiredPropertyIsNullException(nameof(request.Inventory.IncludeOriginalFiles));
		}

        var stopwatch = Stopwatch.StartNew();

        // Process files and process metadata are excluded in every case; each include flag set to
        // false adds one more excluded type.
        var excludedFileTypes = new List<FileType>
		{
			FileType.ActiveProcessFile,
			FileType.ProcessMetadata,
		};

		if (request.Inventory.IncludeAnonymizedFiles == false)
		{
			excludedFileTypes.Add(FileType.FinalAnonymized);
		}

		if (request.Inventory.IncludeIntermediateFiles == false)
		{
			excludedFileTypes.Add(FileType.IntermediateAnonymized);
		}

		if (request.Inventory.IncludeOriginalFiles == false)
		{
			excludedFileTypes.Add(FileType.OriginalFile);
		}

		// A virtual tenant id in the request takes precedence, and only when it is absent does the
		// tenant of the signed-in user apply.
		var tenantExternalId = request.Inventory.VirtualTenantId;
        if (!tenantExternalId.HasValue) {
            var user = await _userProvider.GetAsync();
            tenantExternalId = user.Tenant.ExternalId;
        }

		// The lookup is scoped to the tenant. A missing dossier throws, and the dossier's
		// Deduplicate flag is used later for every item.
		var dossier = await _dossierRepository.GetDossierByIdAsync(tenantExternalId.Value, request.Inventory.DossierId);
		if (dossier == null) {
			throw new RequiredPropertyIsNullException(nameof(dossier));
		}

		IReadOnlyCollection<Domain.Entities.Document> dbDocumentsWithFiles = new List<Domain.Entities.Document>().AsReadOnly();

		// Duplicate counts are refreshed before the documents are read, and only when an inventory
		// list is requested.
		if (request.Inventory.IncludeInventoryList == true) {
			await _documentRepository.SetDuplicateCountOfDossier(request.Inventory.DossierId);
		};

		if (request.Inventory.IncludeInventoryList == true) {
			await _documentRepository.SetDuplicateCountOfDossier(request.Inventory.DossierId);
		};

		// With no selection, all of the dossier's documents are read and sorted by
		// OrderByFieldName and SortAscending. A selection, even an empty one, reads only those ids
		// and does not use the sort arguments. The excluded file types apply in both cases.
		if (request.Inventory.SelectedDocuments == null)
		{
			dbDocumentsWithFiles = await _documentRepository.GetDocumentsWithFilesByDossierIdExcludingFileTypes(
				request.Inventory.DossierId,
				excludedFileTypes,
                request.Inventory.OrderByFieldName,
                request.Inventory.SortAscending);
		};
		if (request.Inventory.SelectedDocuments != null)
		{
			dbDocumentsWithFiles = await _documentRepository.GetDocumentsWithFilesByDocumentIdsExcludingFileTypes(
				request.Inventory.SelectedDocuments,
				excludedFileTypes);
        };


        var items = new List<InventoryItemDto>();
        var emailExtensions = FileExtensionConstants.EmailExtensions;

        // Select gives a zero-based position, and Index stores position + 1, so the first document
        // is numbered 1 in the order the documents were read.
        foreach (var (doc, idx) in dbDocumentsWithFiles.Select((value, index) => (value, index)))
        {
            var inventoryItem = await _inventoryItemCreator.CreateAsync(doc);
            inventoryItem.Index = idx + 1;
            inventoryItem.IncludePageNumbers = request.Inventory.IncludePageNumbers;

			// When the dossier does not deduplicate, IsDeduplicated is cleared to null on every
			// item.
			if (!dossier.Deduplicate) {
                inventoryItem.InventoryListItem.IsDeduplicated = null;
            }

            // Only documents whose original extension is an email extension trigger an email
            // lookup. If no email record is found, the sender and receiver are left as the creator
            // set them. All other documents get both fields set to null.
            if (!string.IsNullOrEmpty(doc.OriginalFileExtension) &&
                emailExtensions.Contains(doc.OriginalFileExtension))
            {
                var email = await _emailRepository.GetEmailByDocumentId(doc.Id, request.Inventory.DossierId);
                if (email != null)
                {
                    inventoryItem.SenderEmail = email.From;
                    // Joining a single-element array returns To unchanged, and an empty or null To
                    // becomes null.
                    inventoryItem.ReceiverEmail = !string.IsNullOrEmpty(email.To) ? string.Join(";", [email.To]) : null;
                }
            }
            else
            {
                inventoryItem.SenderEmail = null;
                inventoryItem.ReceiverEmail = null;
            }

            items.Add(inventoryItem);
        }

        stopwatch.Stop();
        // TenantId holds the resolved tenant, whether it came from the request or from the
        // signed-in user.
        var response = new CreateInventoryResponseDto 
		{ 
			Inventory = items,
			TenantId = tenantExternalId
		};

        _logger.LogInformation("[DossierId={DossierId}] Succesfully created inventory in {ElapsedTime}ms.",
			request.Inventory.DossierId, 
			stopwatch.ElapsedMilliseconds);

        return response;
	}
}
