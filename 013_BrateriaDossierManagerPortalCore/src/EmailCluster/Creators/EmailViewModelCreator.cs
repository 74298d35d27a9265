/*
 * Turns an email response from the dossier API into an email view model. It maps the document
 * state, gathers To and CC into one receiver list and derives a reply depth from the thread index.
 * A missing message id stops the mapping with an exception, because the cluster service groups and
 * links emails by that id.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Documents.ViewModels;
using Brateria.DossierManager.Portal.Core.EmailCluster.ViewModels;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;

namespace Brateria.DossierManager.Portal.Core.EmailCluster.Creators;

[ScopedLifetime]
internal sealed class EmailViewModelCreator(ICreator<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState> documentStateCreator)
	: ICreator<GetEmailResponseDto, EmailViewModel>
{
	private readonly ICreator<Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState, Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState> _documentStateCreator = documentStateCreator;

	public async ValueTask<EmailViewModel> CreateAsync(GetEmailResponseDto source)
	{
		if (source.MessageId is null)
		{
			throw new RequiredPropertyIsNullException(nameof(source.MessageId));
		}

		// The mapped state is always kept as OriginalState, while a removed email shows Removed as
		// its State.
		Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState orgDocumentState = await _documentStateCreator.CreateAsync(source.State);
		Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState documentState = source.IsRemoved ? Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState.Removed : orgDocumentState;

		// To entries come before CC entries, and a null list is skipped, so an email with neither
		// gets an empty list.
		List<string> Receivers = new();

		if (source.To is not null)
		{
			Receivers.AddRange(source.To);
		}

		if (source.CC is not null)
		{
			Receivers.AddRange(source.CC);
		}

		return new EmailViewModel()
		{
			DocumentId = source.DocumentId,
			Id = source.MessageId,
			InReplyTo = source.InReplyTo,
			Sender = source.From,
			Subject = source.Subject,
			ThreadIndex = source.ThreadIndex,
			Level = GetReplyLevel(source.ThreadIndex),
			TimeStamp = source.TimeStamp,
			SubsetNames = source.SubsetNames?.ToList(),
			FileName = source.FileName,
			State = documentState,
			OriginalState = orgDocumentState,
			Receivers = Receivers,
			HasChildren = source.HasChildren,
			DossierDocumentNumber = source.DocumentIdNumber,
			IsRemoved = source.IsRemoved
		};
	}

	public static int GetReplyLevel(string? threadIndexBase64)
	{
		if (threadIndexBase64 is null)
		{
			return 0;
		}

		// Bytes decoded from the Base64 thread-index string
		byte[] data = Convert.FromBase64String(threadIndexBase64);

		// Constant overhead: 22 bytes always present
		const int BaseBytes = 22;

		if (data.Length < BaseBytes)
		{
			return 0; // Invalid or missing ThreadIndex
		}

		// Each 5 bytes past the 22 add one level, so 22 bytes give 1, 27 give 2 and 32 give 3. A
		// 30-byte value gives 2 because the division truncates. Text that is not valid Base64
		// makes the decode throw.
		return (data.Length - BaseBytes) / 5 + 1;
	}
}
