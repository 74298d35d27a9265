/*
 * Builds the state object for a document. The active state is chosen by precedence: the error
 * state when the document is in error, otherwise the process state while it is processing,
 * otherwise its regular State. All three fields hold DocumentState values and are mapped through
 * one switch, so any field can yield any of the state classes. Every call creates a new instance.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Domain.States.DocumentStates;
using Brateria.Dossiers.Domain.States.ErrorStates;
using Brateria.Dossiers.Domain.States.ProcessStates;
using System;

namespace Brateria.Dossiers.Infrastructure.Factories;

[ScopedLifetime]
public class DocumentStateInstanceFactory : IDocumentStateInstanceFactory
{
    public BaseDocumentState Create(Document document)
    {
        // The error check comes first, so a document that is both in error and processing resolves
        // to its error state.
        if (document.IsInError)
        {
            // A flag with no matching state value throws instead of falling through to the next
            // field.
            if (!document.ErrorState.HasValue)
                throw new RequiredPropertyIsNullException(nameof(Document.ErrorState));
            return Instantiate(document.ErrorState.Value);
        }

        if (document.IsProcessing)
        {
            if (!document.ProcessState.HasValue)
                throw new RequiredPropertyIsNullException(nameof(Document.ProcessState));
            return Instantiate(document.ProcessState.Value);
        }

        // For example, a document that is neither in error nor processing, with State Saved,
        // yields a SavedDocumentState.
        return Instantiate(document.State);
    }

    private static BaseDocumentState Instantiate(DocumentState state)
    {
        BaseDocumentState ret;
        switch (state)
        {
            case DocumentState.New:
                ret = new NewDocumentState();
                break;
            case DocumentState.ValidationReady:
                ret = new ValidationReadyDocumentState();
                break;
            case DocumentState.Saved:
                ret = new SavedDocumentState();
                break;
            case DocumentState.Locked:
                ret = new LockedDocumentState();
                break;
            // Anonymized has no class of its own and maps to FinishedDocumentState.
            case DocumentState.Anonymized:
                ret = new FinishedDocumentState();
                break;
            case DocumentState.Error:
                ret = new ErrorErrorState();
                break;
            case DocumentState.Failure:
                ret = new FailureErrorState();
                break;
            case DocumentState.Finalizing:
                ret = new FinalizingProcessState();
                break;
            case DocumentState.ImportPending:
                ret = new ImportPendingProcessState();
                break;
            case DocumentState.Processing:
                ret = new ProcessingProcessState();
                break;
            case DocumentState.Queued:
                ret = new QueuedProcessState();
                break;
            case DocumentState.Saving:
                ret = new SavingProcessState();
                break;
            case DocumentState.Validating:
                ret = new ValidatingProcessState();
                break;
            // Values outside the thirteen listed cases throw ArgumentException.
            default:
                throw new ArgumentException($"Unknown document state: {state}");
        }

        return ret;
    }
}
